/*
 * Page that hosts a colour picker table for the blinds display's background or text colour, with
 * the sample swatch hidden; the picker's change handler and the theme colour setup are wired in
 * the constructor.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Dialogs.Parts;
using XLib.Drawing;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Views.Pages.DisplaySettings;

public partial class BlindsDisplayColoursPage : XPageBaseView
{
    private XColorPickerTablesView _colorPicker;
    /// <summary>
    /// True while the constructor runs and false once setup is done.
    /// </summary>
    private bool _loading = true;
    public static Color OriginalColor;

    public static bool ChooseBackgroundColour = true;

    public BlindsDisplayColoursPage(XPageViewType viewType, XPagesViewModel viewModel)
        : base(viewType, viewModel)
    {
        Title = "Custom Blinds Display Background/Text " + XLang.COLORS;

        _colorPicker = new XColorPickerTablesView();
        _colorPicker.ShowColorSample = false;
        ContentView = _colorPicker;

        _colorPicker.SelectedColorChanged += _colorPicker_SelectedColorChanged;

        OnThemeColorsChanged();

        _loading = false;
    }
}
