/*
 * Lets the user pick a custom background or text colour for the blinds display, with the static
 * ChooseBackgroundColour flag deciding which of the two is edited. Focus retitles the view and
 * loads the current theme colour for that target, each picker change is written straight into the
 * theme, and Revert puts OriginalColor back through the picker.
 */
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Dialogs.Parts;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.ControlViews
{
	public partial class XBlindsDisplayColoursView : XControlBaseView
	{
		static XBlindsDisplayColoursView()
		{
			// Static, so the choice is shared by every instance and persists between showings;
			// background is the default.
			ChooseBackgroundColour = true;
		}

		public XBlindsDisplayColoursView(XControlsViewModel controlsViewModel) :
			base("BlindsDisplayColoursView", controlsViewModel)
		{
			_loading = true;

			Title = $"Custom Blinds Display Background/Text {XLang.COLORS}";

			_colorPicker = new XColorPickerTablesView();
			_colorPicker.ShowColorSample = false;
			ContentView = _colorPicker;

			_colorPicker.SelectedColorChanged += _colorPicker_SelectedColorChanged;

			OnThemeColorsChanged();

			_loading = false;
		}

		protected override void InitButtonBar()
		{
			ButtonBar.Clear();
			ButtonBar.AddEmptyButtonSpace();
			_btnRevert = ButtonBar.AddSmallButton("Revert") as XCustomButton;
			AddOkButton();
		}

		public override void Focus()
		{
			base.Focus();

			// Checked on every focus rather than in the constructor, so the flag's value at the
			// moment the view is shown decides which colour is edited.
			if (ChooseBackgroundColour)
			{
				Title = $"Custom Background {XLang.COLOR}";
			}
			else
			{
				Title = $"Custom Text {XLang.COLOR}";
			}

			ShowColour();
		}

		private void _colorPicker_SelectedColorChanged()
		{
			if (_loading) { return; }

			if (ChooseBackgroundColour)
			{
				// Writes both the stored custom colour and the colour currently in use, so the
				// display changes at once.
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

		protected override void OnButtonBarClicked(XView? btn)
		{
			if (btn == _btnRevert)
			{
				// Reverts by setting the picker rather than the theme directly; the theme follows
				// through SelectedColorChanged when the picker raises it.
				_colorPicker.SelectedColor = OriginalColor;
			}
			base.OnButtonBarClicked(btn);
		}


	}
}
