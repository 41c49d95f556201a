using System;
using System.Collections.Generic;
using System.Drawing;

namespace XLib.Drawing;

/// <summary>
/// Name, Size and Bold are stored as properties and fall back to the platform defaults when unset.
/// </summary>
public class XFont : XObject
{
	public static string GenericSansSerifName = "GenericSansSerif";
	public static string GenericSerifName = "GenericSerif";
	public static string GenericMonospaceName = "GenericMonospace";

	public XFont()
	{
	}

	public XFont(string name)
	{
		Name = name;
	}

	public XFont(XFont font)
	{
		this.Name = font.Name;
		this.Size = font.Size;
		this.Bold = font.Bold;
	}

	public XFont(XFont font, float size)
	{
		this.Name = font.Name;
		this.Size = size;
		this.Bold = font.Bold;
	}

	public XFont(XFont font, bool bold)
	{
		this.Name = font.Name;
		this.Size = font.Size;
		this.Bold = bold;
	}

	public override string Name
	{
		get => GetString(XPlatform.DefaultFontName);
		set => Set(value);
	}

	public float Size
	{
		get { return GetFloat(XPlatform.DefaultFontSize); }
		set { Set(value); }
	}

	public bool Bold
	{
		get { return GetBool(false); }
		set { Set(value); }
	}


	public int Height
	{
		get
		{
			// Height and MWidth are measured anew on every call with one "M" and no width limit.
			return XPlatform.MeasureText(this, "M", int.MaxValue, false).Height;
		}
	}

	public int MWidth
	{
		get
		{
			return XPlatform.MeasureText(this, "M", int.MaxValue, false).Width;
		}
	}

	public int CharHeight
	{
		get { return FontMetrics.CharHeightInt; }
	}

	public XFontMetrics FontMetrics
	{
		get { return XPlatform.GetFontMetrics(this); }
	}

	static XFont _defaultFont = null;

	/// <summary>
	/// A faster way to get metrics for the Default Font that caches the result. Do not modify!.
	/// </summary>
	public static XFont DefaultFont
	{
		get
		{
			if (_defaultFont == null)
			{
				_defaultFont = new XFont();
			}
			return _defaultFont;
		}
	}

	public static XFont NewDefaultFont()
	{
		return new XFont();
	}

	public static XFont NewGenericMonospaceFont()
	{
		return new XFont(GenericMonospaceName);
	}

	static XFontMetrics _defaultFontMetrics = null;

	/// <summary>
	/// A faster way to get metrics for the Default Font that caches the result.
	/// </summary>
	public static XFontMetrics DefaultFontMetrics
	{
		get
		{
			if (_defaultFontMetrics == null)
			{
				// Uses a fresh default font so changes made to DefaultFont do not reach the cached
				// metrics.
				_defaultFontMetrics = XPlatform.GetFontMetrics(XFont.NewDefaultFont());
			}
			return _defaultFontMetrics;
		}
	}

	/// <summary>
	/// Returns the description (name, size and bold) of the font. Should only be used for debugging as this could change.
	/// </summary>
	/// <returns></returns>
	public override string ToString()
	{
		string s = string.Format("'{0}', {1}", Name, Size);
		if (Bold)
		{
			s += ", Bold";
		}
		return "{" + s + "}";
	}


	/// <summary>
	/// Returns the largest font size allowed for the text to fit in a rectangle of the
	/// provided width and height. Use XFont.FontSizeToFit() as there are more optional 
	/// parameters.
	/// </summary>
	/// <param name="text"></param>
	/// <param name="width"></param>
	/// <returns>the font size</returns>
	/// pre: (font != null)
	public static float FontSizeToFit(string text, int width, int height, XFont font, bool firstLineIsTop = false, bool lastLineIsBottom = false)
	{
		// Uses a size range of 2 to 250.
		return FontSizeToFit(text, width, height, font, 2, 250, firstLineIsTop, lastLineIsBottom);
	}

	static Dictionary<int, float> _cachedFontSizeToFit = new Dictionary<int, float>();

	/// <summary>
	/// Returns the largest font size allowed for the text to fit in a rectangle of the
	/// provided width and height (or adds padding as specified width/height parameters are -ve).
	/// This method should not be used for wordwrapping.
	/// </summary>
	/// <remarks>Running this method repeatedly with the same arguments
	/// returns a cached result. Thus is can be safely called even if it will not
	/// always have the same result.</remarks>
	/// <param name="text"></param>
	/// <param name="width">The width which </param>
	/// <param name="height"></param>
	/// <param name="font"></param>
	/// <param name="minSize">The minimum point size returned.</param>
	/// <param name="maxSize">The maximum size.</param>
	/// <param name="firstLineIsTop">If true treat start of first row as top</param>
	/// <param name="lastLineIsBottom">if true, treat last line as bottom</param>
	/// <returns>the font size</returns>
	/// pre: (font != null) && (minSize >=1) && (maxSize&gt=minSize)
	public static float FontSizeToFit(string text, int width, int height, XFont font, float minSize, float maxSize, bool firstLineIsTop = false, bool lastLineIsBottom = false)
	{
		if (!XLog.AssertNotNull(text, "text", "FontSizeToFit")) return font.Size;

		// Hash built from every argument, including the font's value hash. Two different argument
		// sets with the same key return the same cached size.
		int cacheKey = 17;
		cacheKey = cacheKey * 31 + text.GetHashCode();
		cacheKey = cacheKey * 31 + width.GetHashCode();
		cacheKey = cacheKey * 31 + height.GetHashCode();
		cacheKey = cacheKey * 31 + font.GetHashCode();
		cacheKey = cacheKey * 31 + minSize.GetHashCode();
		cacheKey = cacheKey * 31 + maxSize.GetHashCode();
		cacheKey = cacheKey * 31 + firstLineIsTop.GetHashCode();
		cacheKey = cacheKey * 31 + lastLineIsBottom.GetHashCode();

		// A lock is held only while reading and writing the cache, so two threads can both measure
		// the same key and store the same result.
		lock (_cachedFontSizeToFit)
		{
			if (_cachedFontSizeToFit.TryGetValue(cacheKey, out float cachedSize))
			{
				return cachedSize;
			}
		}

		float tooBig = maxSize;
		float tooSmall = minSize;
		// The search stops once the range is within half a point; for 2 to 250 that takes about 9
		// halvings.
		float tollerance = 0.5f;

		XFont testFont = new XFont(font);

		while ((tooBig - tooSmall) > tollerance)
		{
			testFont.Size = (tooBig + tooSmall) / 2f;

			// A very large width limit and no wrapping, so only explicit line breaks split the
			// text.
			Size size = XPlatform.MeasureText(testFont, text, UnconstrainedSize.Width, false);

			if (firstLineIsTop || lastLineIsBottom)
			{
				XFontMetrics testFontMetrics = XPlatform.GetFontMetrics(testFont);
				if (firstLineIsTop)
				{
					// Cuts the space above the ascent and the descent so the text can touch the
					// box edges.
					size.Height -= (int)testFontMetrics.TopSpace;
				}
				if (lastLineIsBottom)
				{
					size.Height -= (int)testFontMetrics.Descent;
				}
			}

			// A size that just fits becomes the new lower bound, so tooSmall always holds the
			// largest size known to fit, or minSize.
			if ((size.Width > width) || (size.Height > height))
			{
				tooBig = testFont.Size;
			}
			else
			{
				tooSmall = testFont.Size;
			}
		}

		// Truncates to one decimal, for example 13.87 gives 13.8, so the result never rounds up
		// past a size that fits.
		float result = (int)(tooSmall * 10) / 10f; // down to one decmimal point

		lock (_cachedFontSizeToFit)
		{
			// Once 1000 entries are stored, new results are no longer cached, but existing ones
			// are still returned.
			if (_cachedFontSizeToFit.Count < 1_000)
			{
				_cachedFontSizeToFit[cacheKey] = result;
			}
		}

		return result;
	}

	/// <summary>
	/// A specialised text fit optimised for use for wrapped text.
	/// </summary>
	public static float WrappedTextFontSizeToFit(string text, int width, int height, XFont font, float minSize, float maxSize)
	{
		if (!XLog.AssertNotNull(text, "text", "WrappedTextFontSizeToFit")) return font.Size;
		// Without a width limit wrapping cannot be measured, so this falls back to the single-line
		// search.
		if (IsUnconstrained(width) || IsUnconstrained(height))
		{
			XLog.InternalError("WrappedTextFontSizeToFit() requires valid target width and height.");
			return FontSizeToFit(text, width, height, font, minSize, maxSize);
		}

		float tooBig = maxSize;
		float tooSmall = minSize;
		float tollerance = 0.5f;

		var testFont = new XFont(font);

		while ((tooBig - tooSmall) > tollerance)
		{
			testFont.Size = (tooBig + tooSmall) / 2f;

			// Note: Width is restricted to target width so we we know that 
			// text that is too wide will also have too much height.
			Size size = XPlatform.MeasureText(testFont, text, width, true);

			if (size.Width > width || size.Height > height)
			{
				tooBig = testFont.Size;
			}
			else
			{
				tooSmall = testFont.Size;
			}
		}

		// Not cached, unlike FontSizeToFit.
		float result = (int)(tooSmall * 10) / 10f; // down to one decimal point

		return result;
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
			return false;

		if (obj == this)
			return true;

		XFont xobj = obj as XFont;

		if (xobj == null)
			return false;

		// Must agree with GetHashCode; both use only Name, Size and Bold.
		return ((Name == xobj.Name) && (Size == xobj.Size) && (Bold == xobj.Bold));
	}

	public override int GetHashCode()
	{
		// XOR lets Bold true and false fonts of the same name and size differ by only one bit.
		return (Name.GetHashCode() ^ Size.GetHashCode() ^ Bold.GetHashCode());
	}
}
