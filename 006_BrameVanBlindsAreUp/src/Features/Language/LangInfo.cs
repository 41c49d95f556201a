/*
 * Describes one language entry for the language list. Built-in entries get fixed names, a code and
 * a factory for their Lang object. Custom entries instead read and save their names in app
 * settings, under a key prefix derived from their id.
 */
using XLib;

namespace BrameVan.BlindsAreUp.Features.Language;

public class LangInfo
{
	public string EnglishName;
	public string LocalName;
	public string Code;
	public Func<Lang> GetInstance;

	public string BaseLangName;

	public readonly int CustomLangId;

	public LangInfo(string englishName, string localName, string code, Func<Lang> getInstance)
	{
		EnglishName = englishName;
		LocalName = localName;
		Code = code;
		GetInstance = getInstance;

		BaseLangName = null;
		CustomLangId = 0;
	}

	/// <summary>
	/// A custom entry has no factory. Its names come from settings and fall back to "Custom" and to
	/// English's name.
	/// </summary>
	public LangInfo(int customLangId)
	{
		LocalName = null;
		Code = null;
		GetInstance = null;

		CustomLangId = customLangId;
		LoadCustomSettings();
	}

	/// <summary>
	/// Compares by reference against English's shared info object.
	/// </summary>
	public bool IsEnglish => this == Lang.English.Info;
	public bool IsCustom => CustomLangId > 0;

	/// <summary>
	/// Built-ins other than English show both names, for example "Italian / Italiano".
	/// </summary>
	public string DisplayName => !IsEnglish && !IsCustom 
		? $"{EnglishName} / {LocalName}" 
		: EnglishName;

	/// <summary>
	/// Id 1 gives "&lt;Lang.SettingsBaseName&gt;.Custom1", which is the prefix for both stored
	/// keys.
	/// </summary>
	private string CustomSettingsBaseName => $"{Lang.SettingsBaseName}.Custom{CustomLangId}";

	private void LoadCustomSettings()
	{
		ISettings appSettings = XPlatform.AppSettings();

		var baseName = CustomSettingsBaseName;

		EnglishName = appSettings.GetString(baseName + ".EnglishName", "Custom");
		BaseLangName = appSettings.GetString(baseName + ".BaseLangName",Lang.English.Info.EnglishName);
	}

	public void SaveCustomSettings()
	{
		if (!XLog.Assert(IsCustom)) return;
		if (!XLog.Assert(CustomLangId >= 1,
			$"Invalid {nameof(LangInfo.CustomLangId)} ({CustomLangId})")) return;

		ISettings appSettings = XPlatform.AppSettings();

		var baseName = CustomSettingsBaseName;

		appSettings.SetString(baseName + ".EnglishName",EnglishName);
		appSettings.SetString(baseName + ".BaseLangName",BaseLangName);
	}
}
