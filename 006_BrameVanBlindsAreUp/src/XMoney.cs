/*
 * Stores fixed-point money amounts (two-digit params) and percentages (one-digit params) in an
 * ISettings store by converting them to double and back. The default is converted the same way, so
 * a missing key returns def.
 */
using XLib;

namespace BrameVan.BlindsAreUp;

public static class XMoney
{
	public static void SetMoneyInt(ISettings settings, string key, XDecimal<DecimalParams2> money)
	{
		settings.SetDouble(key, (double)money);
	}

	public static XDecimal<DecimalParams2> GetMoneyInt(ISettings settings, string key, XDecimal<DecimalParams2> def)
	{
		// Reads the double and converts it back to the two-digit decimal type; values go through
		// double on every save and load.
		return (XDecimal<DecimalParams2>) settings.GetDouble(key, (double)def);
	}

	//--

	public static void SetPercent(ISettings settings, string key, XDecimal<DecimalParams1> percent)
	{
		settings.SetDouble(key, (double)percent);
	}

	public static XDecimal<DecimalParams1> GetPercent(ISettings settings, string key, XDecimal<DecimalParams1> def)
	{
		// Same round trip as money, but for the one-digit percent type.
		return (XDecimal<DecimalParams1>) settings.GetDouble(key, (double)def);
	}
}
