using XLib;

namespace BrameVan.BlindsAreUp.Features.Language;

public partial class LangStrings : XObject
{
    public static readonly LangStrings Instance = new();

    private XDelayedTask? _delayedOrdinalsChanged;

    public event Action? OrdinalsChanged;

    public string CurrentLanguageEnglishName { get => GetString("", nameof(CurrentLanguageEnglishName)); private set => Set(value, nameof(CurrentLanguageEnglishName)); }
    public string CurrentLanguageLocalName { get => GetString("", nameof(CurrentLanguageLocalName)); private set => Set(value, nameof(CurrentLanguageLocalName)); }
    public string CurrentLanguageDisplayName { get => GetString("", nameof(CurrentLanguageDisplayName)); private set => Set(value, nameof(CurrentLanguageDisplayName)); }

    /// <summary>
    /// Runs three UI-thread passes in order: language names, then known strings, then strings still
    /// missing.
    /// </summary>
    public async Task UpdateAsync()
    {
        // Update Lang Names
        await RunOnUIThreadAsync(() => UpdateLangNames());
        
        // Update all LangStringIds that are already known, in the UI Thread
        await RunOnUIThreadAsync(() =>
        {
            foreach (var name in PropertyNames)
            {
                // Only property names that contain an underscore and parse as a LangStringId are
                // refreshed; other properties such as the language names are left alone.
                if (name.Contains('_') && Enum.TryParse<LangStringId>(name, true, out var id))
                {
                    var langString = Lang.GetString(id);
                    SetProperty(name, langString);
                }
            }
        });

        // Populate the missing values
        await RunOnUIThreadAsync(() =>
        {
            // Ids with no property yet are added here, so after both passes every LangStringId has
            // a property.
            foreach (var id in Lang.AllLangStringIds)
            {
                var name = id.ToString();
                if (!HasProperty(name))
                {
                    var langString = Lang.GetString(id);
                    SetProperty(name, langString);
                }
            }
        });

    }

    public void UpdateLangNames()
    {
        var lang = Lang.Current;
        // With no current language, the names keep their previous values.
        if(!XLog.AssertNotNull(lang,"Lang.Current", "UpdateLangNames")) return;

        CurrentLanguageEnglishName = lang.EnglishName;
        CurrentLanguageLocalName = lang.LocalName;
        CurrentLanguageDisplayName = lang.DisplayName;
    }


    public void UpdateLangString(LangStringId id)
    {
        RunOnUIThread(() => SetProperty(id.ToString(), Lang.GetString(id)));
    }

    public async Task UpdateLangStringsAsync(Lang? lang)
    {
        await Task.Run(async () =>
        {
            var ids = Lang.AllLangStringIds;
            int index = 0;
            int count = ids.Count;
            while (index < count)
            {
                // PERFORMANCE: Update up to 10 items per each UI Thread Run-Task, but with a yield-pause in between
                await RunOnUIThreadAsync(() =>
                {
                    // Each UI-thread run sets at most 10 strings; index is shared with the outer
                    // loop, so the next run resumes where this one stopped.
                    for (int num = 10; index < count && num > 0; num--)
                    {
                        var id = ids[index];
                        // A null language sets every string to the empty string, which is how
                        // ClearLangStringsAsync blanks them all.
                        var langString = lang == null ? "" : lang.GetStringOrDefault(id);
                        this.SetProperty(id.ToString(), langString);
                        index++;
                    }
                });
                // The 50 ms pause between batches leaves the UI thread free to handle other work
                // while a long list is refreshed.
                await PauseAsync(50);
            }
        });
    }

    public async Task ClearLangStringsAsync()
    {
        await UpdateLangStringsAsync(null);
    }

    protected override void OnPropertyChanged(string name)
    {
        base.OnPropertyChanged(name);
        // The delayed task is created once on the first property change and reused; its 100 ms
        // delay restarts on each change, so a burst of "ordinal_" changes ends in a single
        // OrdinalsChanged call on the UI thread.
        _delayedOrdinalsChanged ??= new XDelayedTask(() => OrdinalsChanged?.Invoke(),
            100, runOnUIThread: true);

        if (name.StartsWith("ordinal_"))
            _delayedOrdinalsChanged.Start();
    }
}
