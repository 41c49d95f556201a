/*
 * Prints one fixed date and time in several cultures, with a standard format specifier per test.
 * OnTestsStarted builds the culture list before any test runs, and each test writes one line per
 * culture, "tag 'formatted'", for the output to be read by eye rather than asserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Runtime.InteropServices.JavaScript.JSType;
using BrameVan.BlindsAreUp;
using XLib;
using XLib.Tests;
using System.Globalization;



namespace BrameVan.BlindsAreUp.Tests;

public class LanguageTests : XTestsBase
{
	/// <summary>
	/// Null until OnTestsStarted fills it; the tests rely on that having run first.
	/// </summary>
	List<CultureInfo> Cultures;

	public LanguageTests() : base()
	{
	}

	protected override void OnTestsStarted()
	{
		base.OnTestsStarted();

		Cultures = new List<CultureInfo>()
		{
			CultureInfo.GetCultureInfo("en-GB"),
			CultureInfo.GetCultureInfo("en-US"),
			CultureInfo.GetCultureInfo("en-DE"),
			CultureInfo.GetCultureInfo("de-DE"),
			CultureInfo.GetCultureInfo("fr-FR"),
		};

		// The machine's current culture goes first, and is added only when it is not already among
		// the fixed five, so it is never listed twice.
		if (!Cultures.Contains(CultureInfo.CurrentCulture))
		{
			Cultures.Insert(0, CultureInfo.CurrentCulture);
		}
	}

	#region Language tests

	[XTestMethod]
	[Preserve]
	public void L01_LongDateString()
	{
		// Day 31 cannot be a month and 19:30 differs between 12- and 24-hour clocks, so the
		// day/month order and the clock style show in the output.
		var dt = new DateTime(2024, 12, 31, 19, 30, 0);
		var defaultResult = dt.ToLongDateString();

		foreach (var culture in Cultures)
		{
			// "D" is the culture's long date pattern.
			WriteLine($"{culture.IetfLanguageTag} '{dt.ToString("D", culture)}'");
		}
	}

	[XTestMethod]
	[Preserve]
	public void L02_ShortDateString()
	{
		var dt = new DateTime(2024, 12, 31, 19, 30, 0);
		var defaultResult = dt.ToShortDateString();

		foreach (var culture in Cultures)
		{
			// "d" is the culture's short date pattern.
			WriteLine($"{culture.IetfLanguageTag} '{dt.ToString("d", culture)}'");
		}
	}

	[XTestMethod]
	[Preserve]
	public void L03_LongTimeString()
	{
		var dt = new DateTime(2024, 12, 31, 19, 30, 0);
		var defaultResult = dt.ToLongTimeString();

		foreach (var culture in Cultures)
		{
			// "T" is the culture's long time pattern.
			WriteLine($"{culture.IetfLanguageTag} '{dt.ToString("T", culture)}'");
		}
	}

	[XTestMethod]
	[Preserve]
	public void L04_ShortTimeString()
	{
		var dt = new DateTime(2024, 12, 31, 19, 30, 0);
		var defaultResult = dt.ToShortTimeString();

		foreach (var culture in Cultures)
		{
			// "t" is the culture's short time pattern.
			WriteLine($"{culture.IetfLanguageTag} '{dt.ToString("t", culture)}'");
		}
	}

	#endregion // Language tests
}
