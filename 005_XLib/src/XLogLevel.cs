/*
 * Log severities, ordered by value from Debug up to InternalError.
 */
using System.Diagnostics;

using XLib;
using XLib.Drawing;

namespace XLib
{
	public enum XLogLevel
	{
		Debug,
		Info,
		Warning,
		Error,
		InternalError
	}
}
