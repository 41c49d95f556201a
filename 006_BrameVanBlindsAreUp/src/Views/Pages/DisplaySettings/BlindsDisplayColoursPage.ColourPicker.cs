/*
 * Uses one colour picker page to edit either the blinds display's background colour or its text
 * colour. The static ChooseBackgroundColour flag picks which colour the title, the picker and the
 * theme writes refer to. Focus sets the title and loads the matching theme colour into the picker,
 * and each later change writes that colour back.
 */
using XLib;
using XLib.Views;
using XLib.Dialogs.Parts;

using BrameVan.BlindsAreUp.ViewModels;



namespace BrameVan.BlindsAreUp.Views.Pages.DisplaySettings
{
	public partial class BlindsDisplayColoursPage : XPageBaseView
	{
        /// <summary>
        /// The flag is static, so all instances share it; the type initializer starts it on
        /// background.
        /// </summary>
        static BlindsDisplayColoursPage()
        {
            ChooseBackgroundColour = true;
        }

        protected override void InitButtonBarButtons()
        {
            ButtonBar.AddEmptyButtonSpace();
            ButtonBar.AddEmptyButtonSpace();

            ButtonBar.AddSmallButton("Revert", () =>
            {
                // Revert only sets the picker back to OriginalColor.
                _colorPicker.SelectedColor = OriginalColor;
            });
        }

        public override void Focus()
        {
            base.Focus();

            if (ChooseBackgroundColour)
            {
                Title = "Custom Background " + XLang.COLOR;
            }
            else
            {
                Title = "Custom Text " + XLang.COLOR;
            }
            ShowColour();
        }

        private void _colorPicker_SelectedColorChanged()
        {
            // While _loading is set, picker changes leave the theme untouched.
            if (_loading)
            {
                return;
            }

            if (ChooseBackgroundColour)
            {
                // Both the custom colour and the colour in use are set, so the display and the
                // stored custom choice stay the same.
                Theme.CustomBlindsDisplayBackColor = _colorPicker.SelectedColor;
                Theme.BlindsDisplayBackColor = _colorPicker.SelectedColor;
            }
            else
            {
                Theme.CustomBlindsDisplayTextColor = _colorPicker.SelectedColor;
                Theme.BlindsDisplayTextColor = _colorPicker.SelectedColor;
            }
        }

        private void ShowColour()
        {
            if (ChooseBackgroundColour)
            {
                _colorPicker.SelectedColor = Theme.BlindsDisplayBackColor;
            }
            else
            {
                _colorPicker.SelectedColor = Theme.BlindsDisplayTextColor;
            }
        }
    }
}
