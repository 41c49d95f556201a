// Stand-in for Android.Graphics of Mono.Android: a Canvas that draws nothing, a Paint that
// measures text from its size and character count, paths that keep their bounds, and bitmaps
// that are only sized pixel buffers (PNG/JPEG are not decoded or encoded).
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Graphics
{
	/// <summary>
	/// Paint feeds Path here: GetTextPath measures the text and stores its box, and ComputeBounds
	/// returns the bounds of that box. Canvas keeps only a clip rectangle, which Save pushes onto a
	/// stack and ClipRect and Translate change. Bitmap.Compress writes a tag, the width, the height
	/// and the pixels, and BitmapFactory.DecodeStream reads them back into a new bitmap.
	/// </summary>
	public struct Color
	{
		private readonly int _argb;

		public Color(int argb) => _argb = argb;

		public Color(byte r, byte g, byte b, byte a) => _argb = (a << 24) | (r << 16) | (g << 8) | b;

		public byte A => (byte)(_argb >> 24);
		public byte R => (byte)(_argb >> 16);
		public byte G => (byte)(_argb >> 8);
		public byte B => (byte)_argb;

		public int ToArgb() => _argb;

		public static Color Argb(int alpha, int red, int green, int blue) => new Color((byte)red, (byte)green, (byte)blue, (byte)alpha);

		public static Color Transparent => new Color(0);
		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));

		public static implicit operator int(Color c) => c._argb;

		public override string ToString() => $"#{_argb:X8}";
	}

	public class Rect : Java.Lang.Object
	{
		public Rect() { }

		public Rect(int left, int top, int right, int bottom) => Set(left, top, right, bottom);

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }

		public int Width() => Right - Left;
		public int Height() => Bottom - Top;

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	public class RectF : Java.Lang.Object
	{
		public RectF() { }

		public RectF(float left, float top, float right, float bottom) => Set(left, top, right, bottom);

		public float Left { get; set; }
		public float Top { get; set; }
		public float Right { get; set; }
		public float Bottom { get; set; }

		public void Set(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	/// <summary>
	/// A path keeps the points it was given, so its bounds can be computed.
	/// </summary>
	public class Path : Java.Lang.Object
	{
		private readonly List<(float x, float y)> _points = new List<(float, float)>();

		public void Reset() => _points.Clear();

		public void MoveTo(float x, float y) => _points.Add((x, y));

		public void LineTo(float x, float y) => _points.Add((x, y));

		/// <summary>
		/// Only the oval's two corners are kept, not points along the arc, so the bounds cover the
		/// whole oval, unlike Android, whose bounds follow only the arc that was added.
		/// </summary>
		public void ArcTo(RectF oval, float startAngle, float sweepAngle)
		{
			_points.Add((oval.Left, oval.Top));
			_points.Add((oval.Right, oval.Bottom));
		}

		public void AddRect(float left, float top, float right, float bottom)
		{
			_points.Add((left, top));
			_points.Add((right, bottom));
		}

		public void AddPath(Path src, float dx, float dy)
		{
			foreach (var p in src._points)
				_points.Add((p.x + dx, p.y + dy));
		}

		public void Offset(float dx, float dy)
		{
			for (int i = 0; i < _points.Count; i++)
				_points[i] = (_points[i].x + dx, _points[i].y + dy);
		}

		public void Close() { }

		public bool IsEmpty => _points.Count == 0;

		public void ComputeBounds(RectF bounds, bool exact)
		{
			if (_points.Count == 0)
			{
				bounds.Set(0, 0, 0, 0);
				return;
			}
			float l = float.MaxValue, t = float.MaxValue, r = float.MinValue, b = float.MinValue;
			foreach (var p in _points)
			{
				l = Math.Min(l, p.x);
				t = Math.Min(t, p.y);
				r = Math.Max(r, p.x);
				b = Math.Max(b, p.y);
			}
			bounds.Set(l, t, r, b);
		}
	}

	public class Shader : Java.Lang.Object
	{
		public enum TileMode
		{
			Clamp = 0,
			Repeat = 1,
			Mirror = 2,
		}
	}

	public class LinearGradient : Shader
	{
		public LinearGradient(float x0, float y0, float x1, float y1, int color0, int color1, TileMode tile) { }
	}

	public class ColorFilter : Java.Lang.Object
	{
	}

	public class ColorMatrixColorFilter : ColorFilter
	{
		public ColorMatrixColorFilter(float[] array) => Array = array;

		public float[] Array { get; }
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}

	public class Typeface : Java.Lang.Object
	{
		private Typeface(string family, TypefaceStyle style)
		{
			Family = family;
			Style = style;
		}

		public string Family { get; }
		public TypefaceStyle Style { get; }
		public bool IsBold => (Style & TypefaceStyle.Bold) != 0;

		public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
		public static Typeface DefaultBold { get; } = new Typeface("sans-serif", TypefaceStyle.Bold);
		public static Typeface SansSerif { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
		public static Typeface Serif { get; } = new Typeface("serif", TypefaceStyle.Normal);
		public static Typeface Monospace { get; } = new Typeface("monospace", TypefaceStyle.Normal);
	}

	/// <summary>
	/// Text is measured without glyphs: every character but zero-width ones is 0.55 em wide, and
	/// a line's ascent/descent are fixed fractions of the text size.
	/// </summary>
	public class Paint : Java.Lang.Object
	{
		public const float CharWidthEm = 0.55f;

		public enum Style { Fill = 0, Stroke = 1, FillAndStroke = 2 }
		public enum Cap { Butt = 0, Round = 1, Square = 2 }
		public enum Join { Miter = 0, Round = 1, Bevel = 2 }
		public enum Align { Left = 0, Center = 1, Right = 2 }

		public class FontMetrics : Java.Lang.Object
		{
			public float Top;
			public float Ascent;
			public float Descent;
			public float Bottom;
			public float Leading;
		}

		private Style _style = Style.Fill;

		public Color Color { get; set; } = Color.Black;
		public float StrokeWidth { get; set; }
		public Cap StrokeCap { get; set; }
		public Join StrokeJoin { get; set; }
		public bool AntiAlias { get; set; }
		public bool FilterBitmap { get; set; }
		public bool Dither { get; set; }
		/// <summary>
		/// Alpha is kept apart from Color here, unlike Android, where setting the paint's alpha
		/// changes the alpha of its color.
		/// </summary>
		public int Alpha { get; set; } = 255;
		public float TextSize { get; set; } = 12f;
		public Align TextAlign { get; set; }
		public bool FakeBoldText { get; set; }
		public Typeface Typeface { get; private set; } = Typeface.Default;
		public ColorFilter ColorFilter { get; private set; }
		public Shader Shader { get; private set; }

		public Style GetStyle() => _style;
		public void SetStyle(Style style) => _style = style;
		public Typeface SetTypeface(Typeface typeface) => Typeface = typeface;
		public ColorFilter SetColorFilter(ColorFilter filter) => ColorFilter = filter;
		public Shader SetShader(Shader shader) => Shader = shader;

		public float MeasureText(string text)
		{
			if (string.IsNullOrEmpty(text))
				return 0;
			int count = 0;
			foreach (char c in text)
				if (c != '\u200b' && c != '\n' && c != '\r')
					count++;
			return count * TextSize * CharWidthEm;
		}

		public FontMetrics GetFontMetrics() => new FontMetrics
		{
			Top = -1.056f * TextSize,
			Ascent = -0.928f * TextSize,
			Descent = 0.244f * TextSize,
			Bottom = 0.271f * TextSize,
			Leading = 0f,
		};

		/// <summary>
		/// The outline of the text is its measured box on the baseline at (x, y).
		/// </summary>
		public void GetTextPath(string text, int start, int end, float x, float y, Path path)
		{
			float w = MeasureText(text.Substring(start, end - start));
			float left = TextAlign == Align.Center ? x - w / 2 : TextAlign == Align.Right ? x - w : x;
			var fm = GetFontMetrics();
			path.Reset();
			path.AddRect(left, y + fm.Ascent, left + w, y + fm.Descent);
		}
	}

	/// <summary>
	/// No drawing surface: every draw call does nothing. The clip is tracked so ClipBounds answers.
	/// </summary>
	public class Canvas : Java.Lang.Object
	{
		private readonly Stack<Rect> _saved = new Stack<Rect>();
		private Rect _clip;

		public Canvas() => _clip = new Rect(0, 0, 0, 0);

		public Canvas(Bitmap bitmap) => _clip = new Rect(0, 0, bitmap.Width, bitmap.Height);

		public Rect ClipBounds => new Rect(_clip.Left, _clip.Top, _clip.Right, _clip.Bottom);

		public int Save()
		{
			_saved.Push(ClipBounds);
			return _saved.Count;
		}

		public void Restore()
		{
			// A Restore with nothing saved is ignored here, unlike Android, which throws
			// IllegalStateException.
			if (_saved.Count > 0)
				_clip = _saved.Pop();
		}

		public bool ClipRect(Rect rect)
		{
			_clip = new Rect(Math.Max(_clip.Left, rect.Left), Math.Max(_clip.Top, rect.Top), Math.Min(_clip.Right, rect.Right), Math.Min(_clip.Bottom, rect.Bottom));
			return _clip.Right > _clip.Left && _clip.Bottom > _clip.Top;
		}

		public void Translate(float dx, float dy)
		{
			_clip = new Rect(_clip.Left - (int)dx, _clip.Top - (int)dy, _clip.Right - (int)dx, _clip.Bottom - (int)dy);
		}

		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
		public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) { }
		public void DrawOval(RectF oval, Paint paint) { }
		public void DrawRect(Rect r, Paint paint) { }
		public void DrawRect(RectF r, Paint paint) { }
		public void DrawPath(Path path, Paint paint) { }
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
	}

	/// <summary>
	/// A bitmap of a given size holding ARGB pixels in memory.
	/// </summary>
	public class Bitmap : Java.Lang.Object
	{
		public enum Config
		{
			Argb8888 = 5,
		}

		public enum CompressFormat
		{
			Jpeg = 0,
			Png = 1,
			Webp = 2,
		}

		private readonly int[] _pixels;

		private Bitmap(int width, int height)
		{
			Width = width;
			Height = height;
			// A zero or negative size gives an empty pixel array here, unlike Android's
			// CreateBitmap, which throws when the width or height is not above zero.
			_pixels = new int[Math.Max(0, width) * Math.Max(0, height)];
		}

		public int Width { get; }
		public int Height { get; }
		public bool IsRecycled { get; private set; }

		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

		/// <summary>
		/// The source pixels are neither copied nor scaled, so the new bitmap's pixels are all
		/// zero, unlike Android.
		/// </summary>
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight);

		public void EraseColor(int color) => Array.Fill(_pixels, color);

		public int GetPixel(int x, int y) => _pixels[y * Width + x];

		/// <summary>
		/// Writes the size and pixels in this stand-in's own raw form, which BitmapFactory reads
		/// back.
		/// </summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			// Format and quality are ignored, so every format is written in the same raw layout.
			using var w = new BinaryWriter(stream, System.Text.Encoding.UTF8, leaveOpen: true);
			w.Write(BitmapFactory.Magic);
			w.Write(Width);
			w.Write(Height);
			foreach (int p in _pixels)
				w.Write(p);
			return true;
		}

		/// <summary>
		/// Only the flag is set and the pixels stay readable, unlike Android, where using a
		/// recycled bitmap throws.
		/// </summary>
		public void Recycle() => IsRecycled = true;

		internal void SetPixels(int[] pixels) => Array.Copy(pixels, _pixels, Math.Min(pixels.Length, _pixels.Length));
	}

	/// <summary>
	/// Decodes what Bitmap.Compress wrote, and reads the size of PNG images (their pixels are not
	/// decoded: they stay transparent).
	/// </summary>
	public static class BitmapFactory
	{
		internal const int Magic = 0x42535442;

		public static Bitmap DecodeStream(Stream stream)
		{
			using var ms = new MemoryStream();
			stream.CopyTo(ms);
			byte[] data = ms.ToArray();
			if (data.Length >= 12 && BitConverter.ToInt32(data, 0) == Magic)
			{
				int w = BitConverter.ToInt32(data, 4), h = BitConverter.ToInt32(data, 8);
				var bmp = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
				var pixels = new int[Math.Max(0, (data.Length - 12) / 4)];
				Buffer.BlockCopy(data, 12, pixels, 0, pixels.Length * 4);
				bmp.SetPixels(pixels);
				return bmp;
			}
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
			}
			return null;
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
	}

	public class GradientDrawable : Drawable
	{
		public int StrokeWidth { get; private set; }
		public Color StrokeColor { get; private set; }

		public void SetStroke(int width, Color color)
		{
			StrokeWidth = width;
			StrokeColor = color;
		}
	}

	public class Icon : Java.Lang.Object
	{
		private Icon(Bitmap bitmap) => Bitmap = bitmap;

		public Bitmap Bitmap { get; }

		public static Icon CreateWithBitmap(Bitmap bits) => new Icon(bits);
	}
}
