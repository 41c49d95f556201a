/*
 * Edits the main and stripe colours of ControlsViewModel.EditChip with a colour picker whose
 * sample draws the chip itself. The Main and Stripe buttons choose which of the two colours the
 * picker edits, and SetEditMode loads that colour into the picker. _loading is raised around every
 * programmatic change of the picker, so its SelectedColorChanged event does not write back into
 * the chip and only the user's picks reach it.
 */
using XLib.Views;
using XLib.Dialogs;
using XLib;
using XLib.Views.Dialogs;
using XLib.Drawing;
using BrameVan.BlindsAreUp.ViewModels;
using System.Drawing;
using BrameVan.BlindsAreUp.Views.Chips;
using XLib.Dialogs.Parts;

namespace BrameVan.BlindsAreUp.Views.ControlViews
{
    public partial class XChipColoursView : XControlBaseView
    {

        //=============
        // Construction
        //
        public XChipColoursView(XControlsViewModel controlsViewModel) : base("ChipColoursView", controlsViewModel)
        {
            // _loading stays true while the picker is built and wired, so no event during setup
            // touches the chip.
            _loading = true;
            _editingMainColor = true;

            Title = "Custom Chip Colour";

            _colorPicker = new XColorPickerTablesView();
            ContentView = _colorPicker;
            _colorPicker.SelectedColorChanged += _colorPicker_SelectedColorChanged;
            // The picker's sample area is drawn as the chip being edited rather than as a plain
            // swatch.
            _colorPicker.DrawColorSample = DrawChipSample;

            _loading = false;
            SetEditMode(true);
        }
        //
        // Construction
        //=============

        //============
        // ButtonBar
        //
        protected override void InitButtonBar()
        {
            ButtonBar.Clear();
            _btnMain = ButtonBar.AddButton("Main") as XCustomButton;
            _btnStripe = ButtonBar.AddButton("Stripe") as XCustomButton;
            _btnRevert = ButtonBar.AddSmallButton("Revert") as XCustomButton;
            AddOkButton();

            // Each button's icon is drawn by a method that reads _editingMainColor, so the icons
            // show which part is being edited.
            _btnMain.ImageDrawMethod = DrawChipIconMain;
            _btnMain.ImageAlignment = XContentAlignment.MiddleLeft;
            _btnMain.Padding = new XThickness(5, 0);
            _btnStripe.ImageDrawMethod = DrawChipIconStripe;
            _btnStripe.ImageAlignment = XContentAlignment.MiddleLeft;
            _btnStripe.Padding = new XThickness(5, 0);
        }
        //
        // ButtonBar
        //============

        //=========
        // Focus
        //
        public override void Focus()
        {
            base.Focus();
            // Reloads the picker from the chip each time the view takes focus, so it shows the
            // chip's current colour for the part being edited.
            SetEditMode(_editingMainColor);
        }
        //
        // Focus
        //=========

        //=============
        // Editing
        //
        void _colorPicker_SelectedColorChanged()
        {
            // Ignored while the constructor or SetEditMode is setting the picker. Otherwise the
            // picked colour goes to the main or the stripe colour, depending on the mode.
            if (_loading)
                return;
            if (ControlsViewModel.EditChip != null)
            {
                if (_editingMainColor)
                    ControlsViewModel.EditChip.ChipColor = _colorPicker.SelectedColor;
                else
                    ControlsViewModel.EditChip.ChipStripeColor = _colorPicker.SelectedColor;
            }
        }

        void DrawChipSample(XView xView, XGraphics graphics, Rectangle drawRect)
        {
            if (ControlsViewModel.EditChip != null)
                XChipImage.DrawChip(graphics, drawRect, ControlsViewModel.EditChip);
        }

        void DrawChipIconMain(XView xView, XGraphics graphics, Rectangle drawRect)
        {
            // Draws the chip body in black while the main colour is being edited and in gray
            // otherwise. The stripe stays light gray.
            XChipImage.DrawChip(graphics, drawRect, _editingMainColor ? Color.Black : Color.Gray, Color.LightGray);
        }

        void DrawChipIconStripe(XView xView, XGraphics graphics, Rectangle drawRect)
        {
            // Mirror of the main icon: the stripe is black while the stripe colour is being edited
            // and gray otherwise, and the body stays light gray.
            XChipImage.DrawChip(graphics, drawRect, Color.LightGray, _editingMainColor ? Color.Gray : Color.Black);
        }

        protected override void OnButtonBarClicked(XView btn)
        {
            if (btn == _btnMain)
                SetEditMode(true);
            else if (btn == _btnStripe)
                SetEditMode(false);
            else if (btn == _btnRevert)
            {
                // Revert restores both colours from EditChipOriginalColors, not just the one being
                // edited, and then reloads the picker for the current part.
                ControlsViewModel.EditChip.ChipColor = ControlsViewModel.EditChipOriginalColors.ChipColor;
                ControlsViewModel.EditChip.ChipStripeColor = ControlsViewModel.EditChipOriginalColors.ChipStripeColor;
                SetEditMode(_editingMainColor);
            }

            // Every click, including these three, is passed on to the base implementation
            // afterwards.
            base.OnButtonBarClicked(btn);
        }

        void SetEditMode(bool editMainColor)
        {
            // Setting SelectedColor below may raise SelectedColorChanged, and the flag keeps that
            // from writing the same colour back into the chip.
            _loading = true;

            _editingMainColor = editMainColor;
            _colorPicker.SelectedColor = _editingMainColor ? ControlsViewModel.EditChip.ChipColor : ControlsViewModel.EditChip.ChipStripeColor;
            // Bold text marks the button for the part now being edited.
            _btnMain.Font.Bold = editMainColor;
            _btnStripe.Font.Bold = !editMainColor;

            _loading = false;
        }
        //
        // Editing
        //=============
    }

}
