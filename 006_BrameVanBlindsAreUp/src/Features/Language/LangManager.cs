/*
 * Keeps the list of selectable languages, restores the current language from app settings and
 * writes it back shortly after it changes. Init must run first. It fills the list, applies the
 * stored choice and only then subscribes to Lang.CurrentChanged. Meanwhile the _loading flag makes
 * the Languages getter and SaveSettings stand down.
 */
using XLib;

namespace BrameVan.BlindsAreUp.Features.Language;

public static class LangManager
{
	static LangManager() { }

	static bool _loading;
	static XDelayedTask _delayedSaveSettings;

	static readonly XCollection<LangInfo> _languages = new ();
	static string _currentLangEnglishName = null;

	#region Init

	public static void Init()
	{
		_loading = true;
		{
			// Removing the handler before adding it keeps a repeated Init from subscribing twice.
			// Leaving it off during LoadSettings means that applying the stored language schedules
			// no save.
			Lang.CurrentChanged -= SaveSettingsDelayed;

			LoadLanguages(); 
				LoadSettings();
			
			Lang.CurrentChanged += SaveSettingsDelayed;
		}
		_loading = false;
	}

	/// <summary>
	/// The order is English first, then the built-ins, then the custom slot. LanguagesIndexOf
	/// positions follow this order.
	/// </summary>
	static void LoadLanguages()
	{
		_languages.Clear();

		_languages.Add(LangEnglish.LangInfo);
		_languages.Add(LangCzech.LangInfo);
		_languages.Add(LangFrench.LangInfo);
		_languages.Add(LangItalian.LangInfo);
		_languages.Add(LangNorwegian.LangInfo);
		_languages.Add(LangPolish.LangInfo);
		_languages.Add(LangPortuguese.LangInfo);

		_languages.Add(Lang.Custom1.Info);
	}

    public static int LanguagesIndexOf(LangInfo info) => _languages.IndexOf(info);

	#endregion

	#region Getters

	public static IReadOnlyList<LangInfo> Languages
	{
		get
		{
			// During loading, a failed assert yields an English-only list.
			if (!XLog.Assert(!_loading))
			{
				var languages = new List<LangInfo>();
				languages.Add(Lang.English.Info);
				return languages;
			}

			return _languages.SafeCopy();
		}
	}

	public static Lang GetBuiltInLanguage(string name, Lang defaultLang, bool ignoreCase = true)
	{
		if (string.IsNullOrWhiteSpace(name))
			return defaultLang;

		// Compare names and local names...

		var languages = _languages.SafeCopy();

		// English names are tried across all entries before any local name, so an English-name
		// match wins. Custom entries are skipped in both passes. For example, "italiano" misses
		// the first pass, then matches Italian's local name.
		foreach (LangInfo info in languages)
		{
			if (info.IsCustom) continue;

			if (name.Equals(info.EnglishName, StringComparison.OrdinalIgnoreCase))
				return info.GetInstance();
		}

		foreach (LangInfo info in languages)
		{
			if (info.IsCustom) continue;

			if (name.Equals(info.LocalName, StringComparison.OrdinalIgnoreCase) ||
			    name.Equals(info.LocalName, StringComparison.CurrentCultureIgnoreCase))
				return info.GetInstance();
		}

		return defaultLang;
	}

	#endregion

	#region Load/Save Settings

	static void LoadSettings()
	{
		ISettings appSettings = XPlatform.AppSettings();

		_currentLangEnglishName = appSettings.GetString(
			Lang.SettingsBaseName + ".CurrentLanguage",
			Lang.English.Info.EnglishName);

		var langInfo = _languages.FirstOrDefault(l =>
			string.Equals(l.EnglishName, _currentLangEnglishName, 
				StringComparison.OrdinalIgnoreCase));

		// For an unknown stored name, use English and reset the remembered name so that
		// SaveSettings compares against "English".
		if (langInfo == null)
		{
			XLog.Warning($"Language '{_currentLangEnglishName}' not found. Defaulting to English.");
			langInfo = Lang.English.Info;
			_currentLangEnglishName = langInfo.EnglishName;
		}

		Lang.SetCurrentLang(langInfo.GetInstance());
	}

	public static void SaveSettingsDelayed()
	{
		// Created on the first call and reused afterwards; each change just starts it again.
		_delayedSaveSettings ??= new (SaveSettings, 500);
		_delayedSaveSettings.Start();
	}

	static void SaveSettings()
	{
		if (_loading) return;

		LangInfo currentLangInfo = Lang.Current.Info;
		if (!XLog.AssertNotNull(currentLangInfo)) return;

		// This check is case-sensitive. If the stored value is "italian" and Italian is current,
		// "italian" differs from "Italian", so the canonical form is written once.
		if (_currentLangEnglishName == currentLangInfo.EnglishName)
			return;

		ISettings appSettings = XPlatform.AppSettings();

		appSettings.SetString(
			Lang.SettingsBaseName + ".CurrentLanguage",
			currentLangInfo.EnglishName);

		_currentLangEnglishName = currentLangInfo.EnglishName;
	}

	#endregion
}
