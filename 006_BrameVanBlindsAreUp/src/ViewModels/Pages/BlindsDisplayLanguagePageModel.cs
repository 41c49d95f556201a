using System.ComponentModel;
using BrameVan.BlindsAreUp.Features.Language;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.ViewModels.Pages;

/// <summary>
/// State behind the Blinds Display Language page: the current language, its base language and,
/// for the custom language, its name and strings. Edits to the custom name and strings go straight
/// to Lang.Custom1 and are saved after a short delay.
/// </summary>
public class BlindsDisplayLanguagePageModel : BasePageModel
{
    public bool EnableControls { get => GetBool(false); private set => Set(value); }
    public bool IsCustomLang { get => GetBool(false); private set => Set(value); }
    public bool ShowCustomLangStrings { get => GetBool(false); private set => Set(value); }
    public bool EnableEditCustomLangStrings { get => GetBool(false); private set => Set(value); }
    public bool EnableImportButton { get => GetBool(false); private set => Set(value); }
    public bool EnableExportButton { get => GetBool(false); private set => Set(value); }

    public string LanguageSelectionButtonText { get => GetString(""); private set => Set(value); }
    public string BaseLanguageButtonText { get => GetString(""); private set => Set(value); }
    public string BaseHeaderText { get => GetString(""); private set => Set(value); }
    public string CustomHeaderText { get => GetString(""); private set => Set(value); }
    public string EditCustomLangName { get => GetString(""); set => Set(value); }

    /// <summary>
    /// One property per LangStringId: the strings of the base language (of the current language
    /// itself when it is built in).
    /// </summary>
    public readonly LangStrings BaseLangStrings = new();

    /// <summary>
    /// One property per LangStringId: the custom language's own strings, edited on the page.
    /// </summary>
    public readonly LangStrings EditCustomLangStrings = new();

    // True while the page's values are refreshed from the languages, so those changes are not
    // taken as user edits.
    private bool _updating;

    public BlindsDisplayLanguagePageModel()
    {
        Bind(nameof(EditCustomLangName), OnEditCustomLangNameChanged);
        EditCustomLangStrings.PropertyChanged += EditCustomLangStrings_PropertyChanged;
        Lang.CurrentChanged += () => RunOnUIThread(async () => await UpdateAsync());
        RunOnUIThread(async () => await UpdateAsync());
    }

    private async Task UpdateAsync()
    {
        _updating = true;
        EnableControls = false;
        try
        {
            var lang = Lang.Current;
            var baseLang = lang.IsCustom ? Lang.CurrentBase : lang;

            IsCustomLang = lang.IsCustom;
            ShowCustomLangStrings = lang.IsCustom;
            EnableEditCustomLangStrings = lang.IsCustom;
            EnableImportButton = lang.IsCustom;
            EnableExportButton = lang.IsCustom;

            LanguageSelectionButtonText = lang.DisplayName;
            BaseLanguageButtonText = Lang.CurrentBase.DisplayName;
            BaseHeaderText = baseLang.DisplayName;
            CustomHeaderText = lang.IsCustom ? lang.DisplayName : "";
            EditCustomLangName = lang.IsCustom ? lang.EnglishName : "";

            await BaseLangStrings.UpdateLangStringsAsync(baseLang);
            if (lang.IsCustom)
                await EditCustomLangStrings.UpdateLangStringsAsync(lang);
            else
                await EditCustomLangStrings.ClearLangStringsAsync();
        }
        finally
        {
            _updating = false;
            EnableControls = true;
        }
    }

    private void OnEditCustomLangNameChanged()
    {
        if (_updating || !Lang.Current.IsCustom) return;

        var info = Lang.Current.Info;
        info.EnglishName = string.IsNullOrWhiteSpace(EditCustomLangName) ? "Custom" : EditCustomLangName;
        info.SaveCustomSettings();
        Lang.Custom1.SaveDelayed();

        LanguageSelectionButtonText = info.DisplayName;
        CustomHeaderText = info.DisplayName;
        LangStrings.Instance.UpdateLangNames();
    }

    private void EditCustomLangStrings_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (_updating || !Lang.Current.IsCustom) return;
        if (!Enum.TryParse<LangStringId>(e.PropertyName, out var id)) return;

        Lang.Custom1.SetString(id, EditCustomLangStrings.StringProperty(e.PropertyName, ""));
        Lang.Custom1.SaveDelayed();
        LangStrings.Instance.UpdateLangString(id);
    }

    public async void OnLanguageSelectionClicked()
    {
        var info = await SelectLanguageAsync("Blinds Display Language", LangManager.Languages, Lang.Current.Info);
        if (info != null && info != Lang.Current.Info)
            Lang.SetCurrentLang(info.GetInstance());
    }

    public async void OnBaseLanguageButtonClicked()
    {
        if (!Lang.Current.IsCustom) return;

        var builtIn = LangManager.Languages.Where(l => !l.IsCustom).ToList();
        var info = await SelectLanguageAsync("Base Language", builtIn, Lang.CurrentBase.Info);
        if (info != null && info != Lang.CurrentBase.Info)
            Lang.SetCurrentLangBase(info.GetInstance());
    }

    public async void OnImportClicked()
    {
        if (!Lang.Current.IsCustom) return;

        var fileData = await XPlatform.Native.PickCsvFile("Import Custom Language");
        if (fileData == null) return;

        var error = await Lang.Custom1.ReadFromFile(fileData);
        if (error != null)
        {
            XMessageBox.ShowMessage(error, "Import Custom Language");
            return;
        }

        // The file holds the name and base language too: keep them and show them.
        Lang.Custom1.Info.SaveCustomSettings();
        Lang.Custom1.SaveDelayed();
        Lang.SetCurrentLang(Lang.Custom1);
    }

    public async void OnExportClicked()
    {
        if (!Lang.Current.IsCustom) return;

        var fileData = await XPlatform.Native.PickCsvFileForSaving($"{Lang.Custom1.EnglishName}.csv", "Export Custom Language");
        if (fileData == null) return;

        var error = await Lang.Custom1.WriteToFile(fileData);
        if (error != null)
            XMessageBox.ShowMessage(error, "Export Custom Language");
    }

    /// <summary>
    /// Lists the languages as radio buttons; returns the one checked when OK is pressed, or null.
    /// </summary>
    private static async Task<LangInfo> SelectLanguageAsync(string caption, IReadOnlyList<LangInfo> languages, LangInfo selected)
    {
        var group = new XRadioButtonGroup();
        var layout = new XLinearLayoutView { VerticalScrolling = true };
        for (int i = 0; i < languages.Count; i++)
        {
            layout.Add(group.Add(new XRadioButtonView(languages[i].DisplayName)));
            if (languages[i] == selected)
                group.CheckedIndex = i;
        }

        var dialog = new XDialogBox { Caption = caption, DialogView = layout, Buttons = XMessageBoxButtons.OkCancel };
        if (!await dialog.ShowAsync() || group.CheckedIndex < 0)
            return null;
        return languages[group.CheckedIndex];
    }
}
