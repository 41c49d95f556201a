/*
 * Edits one custom blinds-display colour: the background colour when the static
 * ChooseBackgroundColour is true, otherwise the text colour. Focus retitles the page and loads
 * that colour from the theme into the picker. Each later pick writes both the custom slot and the
 * colour in use, and _loading suppresses these writes while the constructor runs.
 */
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Dialogs.Parts;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Views.Pages.DisplaySettings
{
    public class BlindsDisplayColoursPage : XPageBaseView
	{
		#region Fields, Constructor

		// Set this to true to set the bakcground colour,
		// or false to set the text colour.
		public static bool ChooseBackgroundColour = true;

		private XColorPickerTablesView		_colorPicker;
		private bool						_loading;

		public BlindsDisplayColoursPage(XPagesViewModel controlsViewModel) 
			: base("BlindsDisplayColoursPage", controlsViewModel)
		{
			_loading = true;
			Title = "Custom Blinds Display Background/Text " + XLang.COLORS;

			_colorPicker = new XColorPickerTablesView();
			_colorPicker.ShowColorSample = false;
			ContentView = _colorPicker;
			
			_colorPicker.SelectedColorChanged += _colorPicker_SelectedColorChanged;
			
			OnThemeColorsChanged();

			_loading = false;
		}

		protected override void InitButtonBarButtons()
		{
			ButtonBar.AddEmptyButtonSpace();
			ButtonBar.AddEmptyButtonSpace();
			// Setting the picker goes through the change handler, so reverting updates the theme
			// like any other pick.
			ButtonBar.AddSmallButton("Revert", () => { _colorPicker.SelectedColor = OriginalColor; });
		}
	
		#endregion

		#region Data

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

		/// <summary>
		/// Reads the static flag on every change, so it must already be set for the colour being
		/// edited.
		/// </summary>
		private void _colorPicker_SelectedColorChanged()
		{
			if (_loading)
				return;

			if (ChooseBackgroundColour)
			{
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

		#endregion
	}
}
