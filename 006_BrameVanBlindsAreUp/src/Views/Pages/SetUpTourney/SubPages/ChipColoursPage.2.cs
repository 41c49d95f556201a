/*
 * Edits the colours of ControlsViewModel.EditChip with a colour picker whose sample draws that
 * chip. The Main and Stripe buttons choose whether picker changes go to the chip's main or stripe
 * colour, and Revert restores both from EditChipOriginalColors. _loading is raised whenever the
 * page sets the picker itself, so the picker's change event does not write back to the chip.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.Views.Chips;
using XLib;
using XLib.Drawing;
using XLib.Views;
using XLib.Views.Graphing;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.SubPages
{
  public partial class ChipColoursPage : XPageBaseView
  {
    /// <summary>
    /// _loading stays true while the picker is wired up, and SetEditMode then starts the page on
    /// the main colour.
    /// </summary>
    public ChipColoursPage (ViewModels.XPagesViewModel controlsViewModel) : base ("ChipColoursPage", controlsViewModel)
    {
      _loading = true;
      _editingMainColor = true;

      Title = "Custom Chip Colour";
      _colorPicker = new XLib.Dialogs.Parts.XColorPickerTablesView ();

      ContentView = _colorPicker;

      _colorPicker.SelectedColorChanged += _colorPicker_SelectedColorChanged;
      _colorPicker.DrawColorSample = DrawChipSample;

      _loading = false;
      SetEditMode (true);
    }    

    protected override void InitButtonBarButtons()
    {
      // The buttons are cast to XCustomButton so that they can draw a chip icon on their left.
      _btnMain = ButtonBar.AddButton ("Main") as XCustomButton;
      _btnStripe = ButtonBar.AddButton ("Stripe") as XCustomButton;

      ButtonBar.AddEmptySpace();

      _btnRevert = ButtonBar.AddSmallButton("Revert") as XCustomButton;
      
      _btnMain.ImageDrawMethod = DrawChipIconMain;
      _btnMain.ImageAlignment = XContentAlignment.MiddleLeft;
      _btnMain.Padding = new XThickness (5, 0);

      _btnStripe.ImageDrawMethod = DrawChipIconStripe;
      _btnStripe.ImageAlignment = XContentAlignment.MiddleLeft;
      _btnStripe.Padding = new XThickness (5, 0);
    }

    /// <summary>
    /// Reloads the picker from the chip on each focus, because the chip may have changed while the
    /// page was away.
    /// </summary>
    public override void Focus()
    {
      base.Focus ();
      SetEditMode (_editingMainColor);
    }

    /// <summary>
    /// Writes the picked colour to the part being edited and ignores changes when there is no chip.
    /// </summary>
    void _colorPicker_SelectedColorChanged()
    {
      if (_loading)
      {
        return;
      }

      if (ControlsViewModel.EditChip != null)
      {
        if (_editingMainColor)
        {
          ControlsViewModel.EditChip.ChipColor = _colorPicker.SelectedColor;
        }
        else
        {
          ControlsViewModel.EditChip.ChipStripeColor = _colorPicker.SelectedColor;
        }
      }
    }

    void DrawChipSample(XView xView, XGraphics graphics, Rectangle drawRect)
    {
      if (ControlsViewModel.EditChip != null)
      {
        XChipImage.DrawChip (graphics, drawRect, ControlsViewModel.EditChip);
      }
    }

    /// <summary>
    /// Both icons use fixed colours, not the edited chip's, to show which part each button edits.
    /// </summary>
    void DrawChipIconMain(XView xView, XGraphics graphics, Rectangle drawRect)
    {
      XChipImage.DrawChip (graphics, drawRect, Color.Black, Color.LightGray, XChipStyle.Classic);
    }

    void DrawChipIconStripe(XView xView, XGraphics graphics, Rectangle drawRect)
    {
      XChipImage.DrawChip (graphics, drawRect, Color.Transparent, Color.Black, XChipStyle.Classic);
    }

    /// <summary>
    /// Revert restores both colours and then reloads the picker with the restored colour for the
    /// current mode. Every click still reaches the base handler.
    /// </summary>
    protected override void OnButtonBarClicked(XView btn)
    {
      if (btn == _btnMain)
      {
        SetEditMode (true);
      }
      else if (btn == _btnStripe)
      {
        SetEditMode (false);
      }
      else if (btn == _btnRevert)
      {
        ControlsViewModel.EditChip.ChipColor = ControlsViewModel.EditChipOriginalColors.ChipColor;
        ControlsViewModel.EditChip.ChipStripeColor = ControlsViewModel.EditChipOriginalColors.ChipStripeColor;
        SetEditMode (_editingMainColor);
      }

      base.OnButtonBarClicked (btn);
    }

    /// <summary>
    /// _loading keeps the SelectedColor assignment from being written back as an edit, and bold
    /// plus Selected mark the active button.
    /// </summary>
    void SetEditMode(bool editMainColor)
    {
      _loading = true;
      _editingMainColor = editMainColor;
      _colorPicker.SelectedColor = _editingMainColor ? ControlsViewModel.EditChip.ChipColor : ControlsViewModel.EditChip.ChipStripeColor;
      _btnMain.Font.Bold = editMainColor;
      _btnMain.Selected = editMainColor;
      _btnStripe.Font.Bold = !editMainColor;
      _btnStripe.Selected = !editMainColor;
      _loading = false;
    }
  }
}
