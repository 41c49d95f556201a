/*
 * Page for choosing custom colours for the chip held in ControlsViewModel.EditChip. One colour
 * picker edits either the main colour or the stripe colour, chosen with the Main and Stripe
 * buttons. Picker changes are written straight into the chip, and Revert copies back the colours
 * in EditChipOriginalColors. The _loading flag stops the page's own assignments to the picker from
 * being written back as edits. The picker's sample area draws the whole chip, so both colours are
 * seen together.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.Views.Chips;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using XLib.Dialogs.Parts;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.SubPages
{
    public class ChipColoursPage : XPageBaseView
    {
        XColorPickerTablesView _colorPicker;

        XCustomButton _btnMain;
        XCustomButton _btnStripe;
        XCustomButton _btnRevert;

        /// <summary>
        /// True during construction and whenever SetEditMode sets the picker itself, so
        /// colour-change events in those spans are ignored.
        /// </summary>
        bool _loading = true;
        /// <summary>
        /// Which colour the picker edits. It is kept across focus changes and Revert.
        /// </summary>
        bool _editingMainColor = true;

        //===========================================================================
        public ChipColoursPage(
            XPageViewType pageType, XPagesViewModel viewModel) :
            base(pageType, viewModel)
        {
            Title = "Custom Chip Colour";

            _colorPicker = new XColorPickerTablesView();
            ContentView = _colorPicker;

            _colorPicker.SelectedColorChanged += _colorPicker_SelectedColorChanged;

            // The sample shows the edited chip with its current colours rather than a plain
            // swatch.
            _colorPicker.DrawColorSample = (v, g, rect) => DrawChipSample(v, g, rect);

            _loading = false;

            // SetEditMode reads EditChip and the Main and Stripe buttons, so all of them need to
            // exist by the time it runs.
            SetEditMode(true);
        }

        //===========================================================================
        protected override void InitButtonBarButtons()
        {
            _btnMain = ButtonBar.AddButton("Main", null, 1) as XCustomButton;
            _btnStripe = ButtonBar.AddButton("Stripe", null, 1) as XCustomButton;
            
            // The gap sets Revert apart from the two mode buttons.
            ButtonBar.AddEmptySpace();

            _btnRevert = ButtonBar.AddSmallButton("Revert", null) as XCustomButton;

            // The Main icon draws a black body with a light gray stripe, and the Stripe icon a
            // transparent body with a black stripe, so each icon shows the part it edits.
            _btnMain.ImageDrawMethod = (v, g, r) => DrawChipIconMain(v, g, r);
            _btnMain.ImageAlignment = XContentAlignment.MiddleLeft;
            _btnMain.Padding = new XThickness(5, 0);

            _btnStripe.ImageDrawMethod = (v, g, r) => DrawChipIconStripe(v, g, r);
            _btnStripe.ImageAlignment = XContentAlignment.MiddleLeft;
            _btnStripe.Padding = new XThickness(5, 0);
        }

        //===========================================================================
        public override void Focus()
        {
            base.Focus();
            // Reloads the picker in the current mode, so it shows the chip's current colour if
            // that changed while the page was away.
            SetEditMode(_editingMainColor);
        }

        //===========================================================================
        private void _colorPicker_SelectedColorChanged()
        {
            if (_loading)
                return;

            // With no chip being edited, picker changes go nowhere.
            if (ControlsViewModel.EditChip != null)
            {
                if (_editingMainColor)
                    ControlsViewModel.EditChip.ChipColor = _colorPicker.SelectedColor;
                else
                    ControlsViewModel.EditChip.ChipStripeColor = _colorPicker.SelectedColor;
            }
        }

        //===========================================================================
        private void DrawChipSample(XView xView, XGraphics graphics, Rectangle drawRect)
        {
            if (ControlsViewModel.EditChip != null)
                XChipImage.DrawChip(graphics, drawRect, ControlsViewModel.EditChip, null);
        }

        //===========================================================================
        private void DrawChipIconMain(XView xView, XGraphics graphics, Rectangle drawRect)
        {
            XChipImage.DrawChip(graphics, drawRect, Color.Black, Color.LightGray, XChipStyle.Classic);
        }

        //===========================================================================
        private void DrawChipIconStripe(XView xView, XGraphics graphics, Rectangle drawRect)
        {
            XChipImage.DrawChip(graphics, drawRect, Color.Transparent, Color.Black, XChipStyle.Classic);
        }

        //===========================================================================
        protected override void OnButtonBarClicked(XView xView)
        {
            if (xView == _btnMain)
            {
                SetEditMode(true);
            }
            else if (xView == _btnStripe)
            {
                SetEditMode(false);
            }
            else if (xView == _btnRevert)
            {
                // Both colours are restored together, whichever mode is active. SetEditMode then
                // reloads the picker without writing the colour back.
                ControlsViewModel.EditChip.ChipColor = ControlsViewModel.EditChipOriginalColors.ChipColor;
                ControlsViewModel.EditChip.ChipStripeColor = ControlsViewModel.EditChipOriginalColors.ChipStripeColor;

                SetEditMode(_editingMainColor);
            }

            // The base handler runs after every click, including the three handled here.
            base.OnButtonBarClicked(xView);
        }

        //===========================================================================
        private void SetEditMode(bool mainColor)
        {
            // Raised so that any change event from assigning SelectedColor is ignored, and cleared
            // at the end.
            _loading = true;
            _editingMainColor = mainColor;

            _colorPicker.SelectedColor = _editingMainColor ?
                ControlsViewModel.EditChip.ChipColor : ControlsViewModel.EditChip.ChipStripeColor;

            // Bold and Selected always mark exactly one of the two buttons as the active mode.
            _btnMain.Font.Bold = mainColor;
            _btnMain.Selected = mainColor;
            _btnStripe.Font.Bold = !mainColor;
            _btnStripe.Selected = !mainColor;

            _loading = false;
        }
    }
}
