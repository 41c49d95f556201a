using System;

namespace XLib.Drawing;

public class XFontMetrics
{
	/// <summary>
	/// The full or postscript name of the font file used. Not always accurately reported.
	/// </summary>
	public string NativeName;

	public float SizeInPoints;
	public float LineSpacing;
	public float Ascent;
	public float Descent;

	/// <summary>
	/// Space above the ascent within a line; FontSizeToFit takes it off when the first line starts
	/// at the top.
	/// </summary>
	public float TopSpace => LineSpacing - Ascent;

	public override string ToString()
	{
		String s = "{";
		s += string.Format("SizeInPoints={0}, LineSpacing={1}, Ascent={2}, Descent={3}", SizeInPoints, LineSpacing, Ascent, Descent);
		return s + "}";
	}

	/// <summary>
	/// Ascent is rounded to nearest but Descent is truncated, for example 11.6 and 3.7 give 12 and
	/// 3, so CharHeightInt is 9.
	/// </summary>
	public int AscentInt => (int)(Ascent + 0.5f);

	public int DescentInt => (int)Descent;

	public int CharHeightInt => AscentInt - DescentInt;

}
