using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.DisplaySettings;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Dialogs.Parts;
using XLib.Drawing;
using XLib.Views;
using XPoker.Tools;


namespace BrameVan.BlindsAreUp.Views.Pages.DisplaySettings;

/// <summary>
/// Edits either the custom background colour or the custom text colour, chosen by the static
/// ChooseBackgroundColour flag.
/// </summary>
public class BlindsDisplayColoursPage : XPageBaseView
{
    private XColorPickerTablesView _colorPicker;
    /// <summary>
    /// Stays true during construction so the initial colour load is not written back to the theme.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Revert restores this; it is assigned elsewhere, since this page never sets it.
    /// </summary>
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

    protected override void InitButtonBarButtons()
    {
        ButtonBar.AddEmptyButtonSpace();
        ButtonBar.AddEmptyButtonSpace();
        ButtonBar.AddSmallButton("Revert", () => { _colorPicker.SelectedColor = OriginalColor; });
    }
    /// <summary>
    /// The mode flag can change between visits, so the title and the shown colour are refreshed on
    /// every focus.
    /// </summary>
    public override void Focus()
    {
        base.Focus();

        if (ChooseBackgroundColour)
            Title = "Custom Background " + XLang.COLOR;
        else
            Title = "Custom Text " + XLang.COLOR;
        ShowColour();
    }
    private void _colorPicker_SelectedColorChanged()
    {
        if (_loading)
            return;

        // Sets both the custom colour and the active display colour, so the change shows at once.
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

    void ShowColour()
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
