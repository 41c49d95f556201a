/*
 * Holds one language's table of strings by id, plus the static state that decides which language
 * the app shows. Each instance exposes its LangInfo data and looks up strings, treating blank
 * entries as missing. The static side keeps Current and CurrentBase, switches them on request,
 * posts the refresh work to the UI thread and then raises CurrentChanged. GetString looks up an id
 * in Current first, then in the base of a custom language, then in English.
 */
using System;
using System.Collections.Generic;
using XLib;

namespace BrameVan.BlindsAreUp.Features.Language;

public partial class Lang(LangInfo info)
{
    public readonly LangInfo Info = info;

    public string EnglishName => Info.EnglishName;

    public string LocalName => Info.LocalName;

    public string BaseLangName => Info.BaseLangName;

    public int CustomLangId => Info.CustomLangId;

    public bool IsEnglish => Info.IsEnglish;

    public bool IsCustom => Info.IsCustom;

    public string DisplayName => Info.DisplayName;

    protected Dictionary<LangStringId, string> LangStrings { get; set; } = null!;

    public bool TryGetString(LangStringId id, out string str)
    {
        // Whitespace-only values count as missing, so a blank entry falls back to another table
        // instead of showing empty text; str is reset to "" whenever the lookup fails.
        if (LangStrings.TryGetValue(id, out str) && !string.IsNullOrWhiteSpace(str))
            return true;
        str = "";
        return false;
    }

    public string GetStringOrDefault(LangStringId id)
    {
        return !TryGetString(id, out string? str) ? "" : str;
    }

    /// <summary>
    /// Settings keys of the language feature start with this name.
    /// </summary>
    public static readonly string SettingsBaseName = "Language";

    public static Lang Current { get; private set; } = null!;

    public static Lang CurrentBase { get; private set; } = null!;

    public static event Action? CurrentChanged;

    static List<LangStringId>? _allLangStringIds;
    /// <summary>
    /// The list is built from the enum once and cached; CustomLang.WriteToFile walks it, so ids are
    /// written in enum order.
    /// </summary>
    public static List<LangStringId> AllLangStringIds => _allLangStringIds ??= [.. Enum.GetValues<LangStringId>()];

    public static CustomLang Custom1 = new(1);

    public static Lang English => LangEnglish.Instance;

    public static void SetCurrentLang(Lang? lang)
    {
        if (!XLog.AssertArgumentNotNull(lang, nameof(lang), "SetCurrentLang")) return;

        Current = lang;
        // The base is found by name, and English is passed as the default.
        CurrentBase = LangManager.GetBuiltInLanguage(lang.Info.BaseLangName, English);
        BrameVan.BlindsAreUp.Features.Language.LangStrings.Instance.UpdateLangNames();
        // Current and CurrentBase change at once, but loading a custom file and refreshing the
        // strings run later on the UI thread, and CurrentChanged fires only after that refresh.
        XObject.PostToUIThread(async () =>
        {
            if (lang is CustomLang customLang && !customLang.LangStringsLoaded)
                await customLang.LoadLangStrings();
            await BrameVan.BlindsAreUp.Features.Language.LangStrings.Instance.UpdateAsync();
            CurrentChanged?.Invoke();
        });
    }

    public static void SetCurrentLangBase(Lang baseLang)
    {
        if (!XLog.Assert(Current.IsCustom, "SetCurrentLangBase", "SetCurrentLangBase")) return;

        XObject.PostToUIThread(async () =>
        {
            // The new base name is stored and saved to settings before the refresh, and the CSV is
            // queued for saving last, so the file's Base row holds the new name.
            Current.Info.BaseLangName = baseLang.EnglishName;
            Current.Info.SaveCustomSettings();
            CurrentBase = baseLang;
            await BrameVan.BlindsAreUp.Features.Language.LangStrings.Instance.UpdateAsync();
            CurrentChanged?.Invoke();
            if (Current is CustomLang customLang)
                customLang.SaveDelayed();
        });
    }

    public static string GetString(LangStringId id)
    {
        if (Current.TryGetString(id, out string? retVal)) return retVal;
        // Example: a custom language lacks timer_level and has Czech as its base, so the result is
        // "Kolo". A language that is not custom skips the base and goes straight to English.
        return Current.IsCustom && CurrentBase.TryGetString(id, out retVal)
            ? retVal
            : English.TryGetString(id, out retVal) 
                ? retVal 
                : "";
    }

    public static string GetOrdinalString(int number)
    {
        // Example: 3 looks up ordinal_first + 2, and 21 returns "21".
        if (number is >= 1 and <= 20)
            return GetString(LangStringId.ordinal_first + number - 1);
        else
            return number.ToString();
    }
}
