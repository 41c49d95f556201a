/*
 * Wraps an Android bitmap as an XBitmap. The bitmap is made blank in ARGB 8888, taken as given, or
 * decoded from a stream by Load, and Save writes it to a file as JPEG or else PNG. GetGraphics
 * gives an XGraphics over a canvas of the same bitmap, so drawing changes its pixels. Dispose
 * recycles the bitmap, and afterwards Width and Height read zero.
 */
using System;
using System.Drawing;
using System.IO;
using XLib;
using XLib.Drawing;
using XLibAndroid.Native;

namespace XLibAndroid.Drawing
{
	/// <summary>
	/// XBitmap over an Android bitmap; drawing on it goes through AndroidGraphics on a canvas of the
	/// bitmap.
	/// </summary>
	public class AndroidBitmap : XBitmap
	{
		private Android.Graphics.Bitmap _bitmap;

		/// <summary>
		/// Starts with no bitmap, so Width and Height are zero until Load succeeds.
		/// </summary>
		public AndroidBitmap()
		{
		}

		public AndroidBitmap(int width, int height)
		{
			_bitmap = Android.Graphics.Bitmap.CreateBitmap(width, height, Android.Graphics.Bitmap.Config.Argb8888);
		}

		public AndroidBitmap(Android.Graphics.Bitmap bitmap)
		{
			_bitmap = bitmap;
		}

		public override object NativeObject => _bitmap;

		public override XImageFormat Format { get; set; } = XImageFormat.Png;

		public override int Width => _bitmap?.Width ?? 0;

		public override int Height => _bitmap?.Height ?? 0;

		public override bool Load(Stream stream, XImageFormat format, bool closeStream = true)
		{
			try
			{
				Android.Graphics.Bitmap bitmap = Android.Graphics.BitmapFactory.DecodeStream(stream);
				// DecodeStream gives null for data it cannot decode, and the current bitmap and
				// Format are then kept.
				if (bitmap == null)
				{
					return false;
				}
				_bitmap = bitmap;
				Format = format;
				return true;
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				return false;
			}
			finally
			{
				// Runs after success, failure and exceptions alike, so the caller's stream is
				// closed whenever closeStream is set.
				if (closeStream)
				{
					stream.Dispose();
				}
			}
		}

		public override void Save(string filename)
		{
			Save(filename, ImageFormatFromFilename(filename, Format));
		}

		public override void Save(string filename, XImageFormat format)
		{
			Save(_bitmap, filename, format);
		}

		public override void Save(string filename, XImageFormat format, int width, int height)
		{
			Save(Android.Graphics.Bitmap.CreateScaledBitmap(_bitmap, width, height, true), filename, format);
		}

		private static void Save(Android.Graphics.Bitmap bitmap, string filename, XImageFormat format)
		{
			if (!XLog.AssertNotNull(bitmap, "bitmap", "Save"))
			{
				return;
			}
			// The extension follows the format. For example, saving "shot.bmp" as Jpeg writes
			// "shot.jpg", and any format but Jpeg gets ".png".
			string extension = format == XImageFormat.Jpeg ? ".jpg" : ".png";
			filename = Path.ChangeExtension(filename, extension);
			using FileStream stream = File.Create(filename);
			bitmap.Compress(format == XImageFormat.Jpeg ? Android.Graphics.Bitmap.CompressFormat.Jpeg : Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
		}

		public override XGraphics GetGraphics()
		{
			Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(_bitmap);
			return new XGraphics(new AndroidGraphics(AndroidPlatform.AppContext, canvas, new Rectangle(0, 0, Width, Height)));
		}

		public override void Dispose()
		{
			_bitmap?.Recycle();
			_bitmap = null;
		}
	}
}
