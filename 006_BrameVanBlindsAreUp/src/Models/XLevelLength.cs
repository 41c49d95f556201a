/*
 * Turns a level length in minutes into display text, with short unit names when asked.
 */
using System;
using XLib;

namespace BrameVan.BlindsAreUp.Models;

public static class XLevelLength
{
	public static string FormatLength(float a)
	{
		return FormatLength(a, false);
	}

	public static string FormatLength(float a, bool b)
	{
		string result;

		if (a < 1)
		{
			// Under a minute, the length shows as rounded seconds, so 0.5 gives "30 Seconds".
			result = $"{(int)Math.Round(a * 60)} {(b ? "Secs" : "Seconds")}";
		}
		else if (a == 1)
		{
			result = b ? "1 Min" : "1 Minute";
		}
		else
		{
			// The cast cuts off the fraction, so 2.5 shows as "2 Minutes".
			result = $"{(int)a} {(b ? "Mins" : "Minutes")}";
		}

		return result;
	}
}
