using System;
using System.Linq;
using System.IO;
using System.Reflection;
using XLib.Drawing;
using System.Drawing;

namespace XLib.Drawing
{
	/// <summary>
	/// Platform bitmap base; the static factories return null on failure and log the error instead
	/// of throwing.
	/// </summary>
	public abstract class XBitmap : IDisposable
	{
		public bool Load(string filename)
		{
			try
			{
				// FileShare.Read lets other readers keep the file open while it is loaded.
				using (Stream inStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					// The format comes only from the extension, so a file with a wrong extension
					// is passed to Load with the wrong format.
					return Load(inStream, XBitmap.ImageFormatFromFilename(filename), true);
				}
			}
			catch (Exception exception)
			{
				XLog.Error(exception);
				return false;
			}
		}

		public Size Size => new Size(Width, Height);

		public abstract object NativeObject { get; }
		public abstract XImageFormat Format { get; set; }
		public abstract int Width { get; }
		public abstract int Height { get; }

		/// <summary>
		/// Nothing in this class enforces this limit.
		/// </summary>
		public static int MaxBitmapSideLength = 1024;

		public static XBitmap NewBitmap(int width, int height)
		{
			return XPlatform.Native.NewBitmap(width, height);
		}

		/// <summary>
		/// Load a bitmap from the provided file into a new instance of XBitmap.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static XBitmap FromFile(string fileName)
		{
			try
			{
				// The bitmap is not disposed when Load fails; the reference is just dropped.
				XBitmap bitmap = XPlatform.NewBitmap();
				if (!bitmap.Load(fileName))
				{
					bitmap = null;
				}
				return bitmap;
			}
			catch (Exception exception)
			{
				XLog.Error(exception);
				return null;
			}
		}

		/// <summary>
		/// Load a bitmap from the provided stream into a new instance of XBitmap.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="format"></param>
		/// <param name="closeStream"></param>
		/// <returns></returns>
		public static XBitmap FromStream(Stream stream, XImageFormat format, bool closeStream = true)
		{
			try
			{
				// A null stream gives null, but the result of Load is ignored, so a stream that
				// fails to decode still returns a bitmap.
				if (stream == null) return null;
				XBitmap bitmap = XPlatform.NewBitmap();
				bitmap.Load(stream, format, closeStream);
		
		    return bitmap;
			}
			catch (Exception exception)
			{
				XLog.Error(exception);
				return null;
			}
		}

		/// <summary>
		/// Load a bitmap from the provided Embedded resource into a new instance of XBitmap.
		/// </summary>
		/// <param name="assembly"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public static XBitmap FromResource(Assembly assembly, string name)
		{
			try
			{
				// The using block disposes the stream even though Load is also asked to close it.
				using (Stream inStream = XResourceUtils.GetEmbeddedResourceStream(assembly, name))
				{
					if (inStream == null)
					{
						XLog.Error("Resource not found: " + name);
						return null;
					}
					XBitmap bitmap = XPlatform.NewBitmap();
					// Load's result is ignored here too, so a bitmap is returned even when
					// decoding fails.
					bitmap?.Load(inStream, XBitmap.ImageFormatFromFilename(name), true);
					return bitmap;
				}
			}
			catch (Exception exception)
			{
				XLog.Error(exception);
				return null;
			}
		}

		/// <summary>
		/// Read an XBitmap from a stream.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="format"></param>
		/// <returns>true if the stream is successfully loaded</returns>
		public abstract bool Load(Stream stream, XImageFormat format, bool closeStream = true);

		/// <summary>
		/// Save the bitmap to a file. The file format is the the extention part of the filename.
		/// </summary>
		/// <param name="filename"></param>
		public abstract void Save(string filename);

		/// <summary>
		/// Save the bitmap using the specified format. The filename extention is replaced by the equivalent
		/// file extention for the given format.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="format"></param>
		public abstract void Save(string filename, XImageFormat format);

		/// <summary>
		/// Save in the specified size and format. The filename extension is replaced by the equivalent file
		/// extention for the given format.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="format"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public abstract void Save(string filename, XImageFormat format, int width, int height);

		/// <summary>
		/// Determine the type of image file from its filename extension. Known image file extensions
		/// and their file format are: jpeg/jpg = Jpeg, png = Png, ico = Ico.
		/// Other image types are not currently supported.
		/// </summary>
		/// <param name="filename">The filename including the file extension.</param>
		/// <param name="defaultFormat"></param>
		/// <returns>The XImageFormat for the specified filename</returns>
		public static XImageFormat ImageFormatFromFilename(string filename, XImageFormat defaultFormat = XImageFormat.Unknown)
		{
			try
			{
				// Trim and ToLower make ".JPG" and "jpg" match alike; an extension with no match,
				// or a null filename, gives defaultFormat.
				string extension = Path.GetExtension(filename).Trim('.').ToLower();

				if (extension == "jpg" || extension == "jpeg")
				{
					return XImageFormat.Jpeg;
				}
				if (extension == "png")
				{
					return XImageFormat.Png;
				}
				if (extension == "ico")
				{
					return XImageFormat.Ico;
				}
			}
			catch (Exception exception)
			{
				XLog.Error(exception);
			}
			return defaultFormat;
		}

		public abstract XGraphics GetGraphics();
		public abstract void Dispose();
	}
}
