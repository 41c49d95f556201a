/*
 * Stores typed key/value settings in an optional Android Bundle and an ISharedPreferences. Reads
 * check the bundle first and fall back to the preferences. Writes go to both stores, and
 * preference writes share one lazily created editor. With autoCommit each write commits at once;
 * otherwise edits wait until CommitChanges. Booleans are stored as int 1/0 and doubles as
 * invariant-culture text. Any failure is logged through XLog.Error, or swallowed, and the getter
 * returns the caller's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using XLib;
namespace XLibAndroid;
public class AndroidSettings : ISettings
{
	private Android.OS.Bundle? _bundle;
	private ISharedPreferences? _prefs;
	private ISharedPreferencesEditor? _prefs_editor;
	/// <summary>
	/// When true, every setter and Remove commit right away; when false, edits stay in the shared
	/// editor until CommitChanges is called.
	/// </summary>
	private bool _autoCommit = true;
	public AndroidSettings(ISharedPreferences? prefs, bool autoCommit)
	{
		_prefs = prefs;
		_autoCommit = autoCommit;
	}
	/// <summary>
	/// Does nothing when no edit is pending; after committing it drops the editor so the next write
	/// opens a fresh one through prefsEditor.
	/// </summary>
	public void CommitChanges()
	{
		if (_prefs_editor is null) return;
		_ = XObject.OnUIThread;
		_prefs_editor?.Commit();
		_prefs_editor = null;
	}
	public void Remove(string key)
	{
		try
		{
			_bundle?.Remove(key);
			if (_prefs != null)
			{
				prefsEditor()!.Remove(key);
				if (_autoCommit)
					CommitChanges();
			}
		}
		catch (Exception ex) { XLog.Error(ex); }
	}
	public bool Contains(string key)
	{
		try
		{
			if (_bundle != null)
				return _bundle!.Get(key) != null;
			else if (_prefs != null)
				return _prefs.Contains(key);
		}
		catch (Exception ex) { XLog.Error(ex); }
		return false;
	}
	/// <summary>
	/// Booleans are stored as int 1/0, so only a stored 1 reads as true; a stored 2 reads as false.
	/// </summary>
	public bool GetBoolean(string key, bool defaultValue)
	{
		try
		{
			if (_bundle != null)
				return _bundle!.GetInt(key, defaultValue ? 1 : 0) == 1;
			else if (_prefs != null)
				return _prefs.GetInt(key, defaultValue ? 1 : 0) == 1;
		}
		catch (Exception ex) { XLog.Error(ex); }
		return defaultValue;
	}
	public double GetDouble(string key, double defaultValue)
	{
		try
		{
			if (_bundle != null)
			{
				return _bundle!.GetDouble(key, defaultValue);
			}
			else if (_prefs != null)
			{
				try
				{
					// Preferences hold doubles as invariant-culture text (see SetDouble); blank
					// text gives the default, and text such as "1.5e3" parses to 1500.
					string defaultText = _prefs.GetString(key, null);
					if (string.IsNullOrWhiteSpace(defaultText)) return defaultValue;
					if (!double.TryParse(defaultText, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture, out double value))
					{
						// Unparsable text maps to double.MaxValue only when it equals MaxValue's
						// invariant text, otherwise to double.MinValue.
						string MaxDouble = Convert.ToString(double.MaxValue, System.Globalization.CultureInfo.InvariantCulture);
						value = defaultText.Equals(MaxDouble, StringComparison.Ordinal) ? double.MaxValue : double.MinValue;
					}
					return value;
				}
				catch { }
				// Reached only when GetString threw, as for a value saved with another type; int,
				// long and float reads are then tried in that order.
				try
				{
					return _prefs.GetInt(key, (int)defaultValue);
				}
				catch { }
				try
				{
					return _prefs.GetLong(key, (long)defaultValue);
				}
				catch { }
				try
				{
					return _prefs.GetFloat(key, (float)defaultValue);
				}
				catch { }
			}
		}
		catch (Exception ex) { XLog.Error(ex); }
		return defaultValue;
	}
	public float GetFloat(string key, float defaultValue)
	{
		try
		{
			if (_bundle != null)
				return _bundle.GetFloat(key, defaultValue);
			else if (_prefs != null)
				return _prefs.GetFloat(key, defaultValue);
		}
		catch (Exception ex) { XLog.Error(ex); }
		return defaultValue;
	}
	public int GetInt(string key, int defaultValue)
	{
		try
		{
			if (_bundle != null)
			{
				if (!_bundle!.ContainsKey(key)) return defaultValue;
				return _bundle!.GetInt(key, defaultValue);
			}
			else if (_prefs != null)
			{
				// Checking Contains first makes a missing key give the default; a value of another
				// type throws and falls through to the string parse below.
				if (!_prefs.Contains(key)) return defaultValue;
				return _prefs.GetInt(key, defaultValue);
			}
		}
		catch { }
		try
		{
			string? defaultText = null;
			if (_bundle != null) defaultText = _bundle!.GetString(key, null);
			// When both stores exist, the preferences text wins; text such as "42" gives 42, and
			// non-numeric text gives the default.
			if (_prefs != null) defaultText = _prefs.GetString(key, null);
			if (defaultText is null) return defaultValue;
			if (int.TryParse(defaultText, out var res))
				return res;
			return defaultValue;
		}
		catch { }
		// Runs only when the string read threw; the cast to int keeps the low 32 bits, so
		// 4294967297 becomes 1.
		try
		{
			if (_bundle != null)
				return (int)_bundle.GetLong(key, defaultValue);
			else if (_prefs != null)
				return (int)_prefs.GetLong(key, defaultValue);
		}
		catch (Exception ex) { XLog.Error(ex); }
		return defaultValue;
	}
	public long GetLong(string key, long defaultValue)
	{
		try
		{
			if (_bundle != null)
				return _bundle!.GetLong(key, defaultValue);
			else if (_prefs != null)
				return _prefs.GetLong(key, defaultValue);
		}
		catch (Exception ex) { XLog.Error(ex); }
		return defaultValue;
	}
	public string GetString(string key, string defaultValue)
	{
		try
		{
			if (_bundle != null)
				return (_bundle!.GetString(key)) ?? defaultValue;
			else if (_prefs != null)
			{
				try
				{
					return _prefs.GetString(key, defaultValue);
				}
				catch { }
				// Fallback for a stored value that is not a string: the raw entry from All is
				// turned into text, so an int 5 returns "5".
				if (!_prefs.Contains(key)) return defaultValue;
				if (((IDictionary<string, object?>)_prefs.All!)[key] is null) return defaultValue;
				return ((IDictionary<string, object?>)_prefs.All!)[key]?.ToString();
			}
		}
		catch (Exception ex) { XLog.Error(ex); }
		return defaultValue;
	}
	public void SetBoolean(string key, bool value)
	{
		try
		{
			_bundle?.PutInt(key, value ? 1 : 0);
			if (_prefs != null)
			{
				prefsEditor()!.PutInt(key, value ? 1 : 0);
				if (_autoCommit) CommitChanges();
			}
		}
		catch (Exception ex) { XLog.Error(ex); }
	}
	public void SetDouble(string key, double value)
	{
		try
		{
			_bundle?.PutDouble(key, value);
			if (_prefs != null)
			{
				// SharedPreferences has no double type, so the value is saved as invariant text
				// that GetDouble parses back.
				string textValue = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
				prefsEditor()!.PutString(key, textValue);
				if (_autoCommit) CommitChanges();
			}
		}
		catch (Exception ex) { XLog.Error(ex); }
	}
	public void SetFloat(string key, float value)
	{
		try
		{
			_bundle?.PutFloat(key, value);
			if (_prefs != null)
			{
				prefsEditor()!.PutFloat(key, value);
				if (_autoCommit) CommitChanges();
			}
		}
		catch (Exception ex) { XLog.Error(ex); }
	}
	public void SetInt(string key, int value)
	{
		try
		{
			_bundle?.PutInt(key, value);
			if (_prefs != null)
			{
				prefsEditor()!.PutInt(key, value);
				if (_autoCommit) CommitChanges();
			}
		}
		catch (Exception ex) { XLog.Error(ex); }
	}
	public void SetLong(string key, long value)
	{
		try
		{
			_bundle?.PutLong(key, value);
			if (_prefs != null)
			{
				prefsEditor()!.PutLong(key, value);
				if (_autoCommit) CommitChanges();
			}
		}
		catch (Exception ex) { XLog.Error(ex); }
	}
	public void SetString(string key, string value)
	{
		try
		{
			_bundle?.PutString(key, value);
			if (_prefs != null)
			{
				prefsEditor()!.PutString(key, value);
				if (_autoCommit) CommitChanges();
			}
		}
		catch (Exception ex) { XLog.Error(ex); }
	}
	/// <summary>
	/// Creates the editor on first use and reuses it, so writes made between commits collect in one
	/// editor.
	/// </summary>
	private ISharedPreferencesEditor? prefsEditor() => _prefs is null ? null : (_prefs_editor ??= _prefs.Edit());
}
