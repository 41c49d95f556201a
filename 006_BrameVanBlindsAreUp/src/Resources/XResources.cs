/*
 * Finds, loads and manages background images and imported sounds. Background images come from two
 * places: bundled assets listed in XResources_generated.Assets, and files the user imported into a
 * BackgroundImagesImported folder under private app storage. A filename that contains a directory
 * separator is treated as imported, and a bare name as bundled. LoadBackgroundImageThumbnail
 * builds on LoadBackgroundImage and caches small JPEG thumbnails in separate Imported and Internal
 * folders, which import and remove delete along with the image. The sound helpers look only at the
 * ImportedSounds folder and match by bare file name.
 */
using XLib;
using XLib.Drawing;
using XLib.IO;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using XLib.Views;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Linq;

namespace BrameVan.BlindsAreUp.Resources
{
	public static class XResources
	{
		// OLD IMAGE FUNCTIONS, LOADED FROM BUNDLE RESOURCES FOLDERS --

		private static bool IsImportedBackgroundImageFile(string filename)
		{
			// Example: "BackgroundImagesImported/x.jpg" counts as imported, "clock01.jpg" does
			// not, and null gives false.
			return (filename != null) && (filename.Contains(Path.DirectorySeparatorChar) || filename.Contains(Path.AltDirectorySeparatorChar));;
		}

		/// <summary>
		/// Extension form of the check; a null item gives false through item?.Filename.
		/// </summary>
		public static bool IsImportedBackgroundImageFile(this XResourceItem item)
		{
			return XResources.IsImportedBackgroundImageFile(item?.Filename);
		}

		/// <summary>
		/// Only the last path segment is kept, so "a/b/c.png" becomes
		/// "BackgroundImagesImported/c.png", joined with the platform separator.
		/// </summary>
		public static string BackgroundImagesImportedSubPathAndFilename(string filename)
		{
			return Path.Combine("BackgroundImagesImported", Path.GetFileName(filename));
		}

		private static string BackgroundImagesImportedFullPath
		{
			get
			{
				return Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "BackgroundImagesImported");
			}
		}

		/// <summary>
		/// The stored relative name "BackgroundImagesImported/x.jpg" is cut down to "x.jpg" and
		/// placed under the imported folder in app storage.
		/// </summary>
		private static string BackgroundImagesImportedFullPathAndFilename(string filename)
		{
			return Path.Combine(BackgroundImagesImportedFullPath, Path.GetFileName(filename));
		}

		/// <summary>
		/// Imported images come first and bundled ones after; each group is sorted on its own.
		/// </summary>
		public static async Task<List<XResourceItem>> GetAllBackgroundImageItemsSortedAsync()
		{
			List<XResourceItem> images = new List<XResourceItem>();
			images.AddRange(await GetImportedBackgroundImageItemsSortedAsync());
			images.AddRange(GetInternalBackgroundImageItemsSorted());
			return images;
		}

		private static async Task<List<XResourceItem>> GetImportedBackgroundImageItemsSortedAsync()
		{
			List<XResourceItem> images = new List<XResourceItem>();
			// The directory scan runs on a thread-pool task; any exception is logged and whatever
			// list was built so far is returned.
			await Task.Run(() =>
			{
				try
				{
					string dir = XResources.BackgroundImagesImportedFullPath;
					if (Directory.Exists(dir))
					{
						var files = Directory.GetFiles(dir, "*"); // bundle resources only support .png and .jpg/.jpeg anyway
						foreach (string filepath in files)
						{
							images.Add(new XResourceItem()
							{
								ItemType = XResourceItemType.ExternalFile,
								Folder = "BackgroundImagesImported",
								Filename = Path.Combine("BackgroundImagesImported", Path.GetFileName(filepath)), // relative path starting with folder name
								Category = "Imported Images",
								Description = Path.GetFileNameWithoutExtension(filepath)
							});
						}
						// Sorted by the file name without its extension.
						images.Sort((a, b) => a.Description.CompareTo(b.Description));
					}
				}
				catch (Exception e)
				{
					XLog.Error(e);
				}
			});
			return images;
		}

		private static List<XResourceItem> GetInternalBackgroundImageItemsSorted()
		{
			List<XResourceItem> images = new List<XResourceItem>();
			images.AddRange(XResources_generated.Assets.Where(item => item.Folder == "Backgrounds"));
			// Orders by category and then description, compared as one joined string.
			images.Sort((a, b) => (a.Category + a.Description).CompareTo(b.Category + b.Description));
			return images;
		}

		public static bool BackgroundImageExists(string filename)
		{
			// A null filename returns false.
			if (!XLog.AssertArgumentNotNull(filename, nameof(filename), nameof(BackgroundImageExists)))
			{
				return false;
			}
			try
			{
				if (IsImportedBackgroundImageFile(filename))
				{
					return File.Exists(BackgroundImagesImportedFullPathAndFilename(filename));
				}
				// Bundled images must match Filename exactly within the Backgrounds folder.
				return XResources_generated.Assets.Find(item => item.Folder == "Backgrounds" && item.Filename == filename) != null;
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				return false;
			}
		}

		/// <summary>
		/// Returns null for an empty name, a missing asset or any exception.
		/// </summary>
		public static XBitmap LoadBackgroundImage(string filename)
		{
			XBitmap image = null;
			if (!string.IsNullOrEmpty(filename))
			{
				try
				{
					if(IsImportedBackgroundImageFile(filename))
					{
						image = XBitmap.FromFile(BackgroundImagesImportedFullPathAndFilename(filename));
					}
					else
					{
						XLog.AssertNotOnUIThread(nameof(LoadBackgroundImage)); // Android only
						XResourceItem resItem = XResources_generated.Assets.Find(item => item.Folder == "Backgrounds" && item.Filename == filename);
						if (resItem != null)
						{
							// Opening and decoding every bundled asset goes through this one lock,
							// so asset reads in this method run one at a time.
							lock (_lockAssetStreamAccess) // Android only
							{
								using (Stream s = XPlatform.OpenAssetStream(resItem.Filename))
								{
									bool dispose = !XPlatform.IsAndroid;
										// Android bitmaps may _only_ be garbage collected, they cannot be disposed without crashing, so pass autodisposal preference on creation
									image = XBitmap.FromStream(s, XBitmap.ImageFormatFromFilename(resItem.Filename), dispose);
								}
							}
						}
						else
						{
							XLog.Warning("Asset not found: " + filename);
						}
					}
				}
				catch (Exception ex)
				{
					XLog.Error(ex);
				}
			}
			return image;
		}

		public static XLib.Drawing.XBitmap LoadBackgroundImageThumbnail(string filename)
		{
			if (!XLog.Assert(!string.IsNullOrWhiteSpace(filename), nameof(LoadBackgroundImageThumbnail), nameof(LoadBackgroundImageThumbnail)))
			{
				return null;
			}
			try
			{
				// The thumbnail is cached under its source file name and built only on the first
				// request.
				string thumbnailFilename = BackgroundImageThumbnailFilename(filename);
				if (!File.Exists(thumbnailFilename)) // create it if it doesn't already exist
				{
					using (XLib.Drawing.XBitmap bitmap = LoadBackgroundImage(filename))
					{
						if (bitmap == null)
						{
							XLog.Warning("Background image not found: " + filename);
							return null;
						}
						// Saved as JPEG at the size that ScaleToFit(256, 256) returns for the
						// source bitmap.
						var size = bitmap.Size.ScaleToFit(256, 256);
						bitmap.Save(thumbnailFilename, XLib.Drawing.XImageFormat.Jpeg, size.Width, size.Height);
					}
				}
				// The thumbnail is read back from disk whether it was just created or already
				// cached.
				return XLib.Drawing.XBitmap.FromFile(thumbnailFilename);
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
			return null;
		}

		private static string BackgroundImageThumbnailFilename(string filename)
		{
			try
			{
				string imagesVersionDir = IsImportedBackgroundImageFile(filename) ? "Imported" : "Internal";
					// thumbnails for internal images are in a diffeent folder so they are not deleted from cache if new images are bundled with an updated app version
				string dir = Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "BackgroundThumbnails" + imagesVersionDir);
				if (!Directory.Exists(dir))
				{
					// Creating the folder here means callers that only want the path, such as the
					// delete steps, still leave the folder in place.
					Directory.CreateDirectory(dir);
				}
				return Path.Combine(dir, Path.GetFileName(filename)); // force filenames of thumbnails to be the same as their source images so it is easier to manually browse the thumbnails cache
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				return null;
			}
		}

		public static async Task<bool> AddImportedBackgroundImage(XFileData fileData)
		{
			if (fileData != null)
			{
				if (!XLog.Assert(!string.IsNullOrEmpty(fileData.FileName), nameof(AddImportedBackgroundImage), nameof(AddImportedBackgroundImage)))
				{
					return false;
				}
				try
				{
					string dir = XResources.BackgroundImagesImportedFullPath;
					if (!Directory.Exists(dir))
					{
						Directory.CreateDirectory(dir);
					}
					// FileName is joined directly to the imported folder; when that file already
					// exists, answering No returns false and changes nothing.
					string filename = Path.Combine(dir, fileData.FileName);
					if (File.Exists(filename))
					{
						if (!await XMessageBox.ShowMessageAsync($"A background image with the file name '{fileData.FileName}' has already been imported.\n\nReplace the existing image?", "Replace image?", XMessageBoxButtons.YesNo))
						{
							return false;
						}
						File.Delete(filename);
						// The full path contains separators, so the thumbnail resolves to the
						// Imported cache folder under the same bare name.
						string thumbFilename = XResources.BackgroundImageThumbnailFilename(filename);
						if (File.Exists(thumbFilename))
						{
							File.Delete(thumbFilename);
						}
					}
					using (Stream s = new MemoryStream(fileData.DataArray))
					{
						// The bytes are decoded as an XBitmap, using the format taken from the
						// file name, and then saved through image.Save rather than copied raw.
						using (var image = XBitmap.FromStream(s, XBitmap.ImageFormatFromFilename(fileData.FileName), closeStream: true))
						{
							image.Save(filename);
						}
					}
					return true;
				}
				catch (Exception ex)
				{
					XLog.Error(ex);
					// The error is logged and shown to the user, and the method falls through to
					// return false.
					XMessageBox.ShowMessage(ex.Message, "Error saving image file!");
				}
			}
			return false;
		}

		public static async Task<bool> RemoveImportedBackgroundImage(string filename)
		{
			// A name without separators, a missing file or any exception all return true; false
			// comes only when the user declines.
			if (!XLog.Assert(IsImportedBackgroundImageFile(filename), nameof(RemoveImportedBackgroundImage), nameof(RemoveImportedBackgroundImage)))
			{
				return true;
			}
			try
			{
				string imageFilename = BackgroundImagesImportedFullPathAndFilename(filename);
				if (!File.Exists(imageFilename))
				{
					return true;
				}
				if (!await XMessageBox.ShowMessageAsync($"Remove the selected image from the list of imported images?", "Remove image?", XMessageBoxButtons.YesNo))
				{
					return false;
				}
				File.Delete(imageFilename);
				string thumbFilename = XResources.BackgroundImageThumbnailFilename(filename);
				if (File.Exists(thumbFilename))
				{
					File.Delete(thumbFilename);
				}
				return true;
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
			return true;
		}

		// NEW ASSET/RESOURCE FUNCTIONS - SOUNDS --

		private static object _lockAssetStreamAccess = new object(); // Android only

		public static string ImportedSoundsFullPath
		{
			get
			{
				return Path.Combine(XPlatform.FileSystem.PrivateAppStoragePath, "ImportedSounds");
			}
		}

		public static string ImportedSoundsFullPathAndFilename(string filename)
		{
			return Path.Combine(ImportedSoundsFullPath, Path.GetFileName(filename));
		}

		/// <summary>
		/// Creates the folder if needed and returns bare file names; on error the list holds
		/// whatever was added before it.
		/// </summary>
		public static List<string> GetImportedSounds()
		{
			var list = new List<string>();
			try
			{
				string dir = XResources.ImportedSoundsFullPath;
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
				var files = Directory.GetFiles(dir); // any files in the folder will do for playing on iOS/Android
				foreach (string file in files)
				{
					list.Add(Path.GetFileName(file));
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
			return list;
		}

		public static bool IsImportedSoundFile(string filename)
		{
			if (string.IsNullOrEmpty(filename))
			{
				return false;
			}
			// Only the imported folder is checked, so a name with no matching imported file
			// returns false.
			return File.Exists(ImportedSoundsFullPathAndFilename(filename));
		}

		/// <summary>
		/// Example: an imported "rain.mp3" becomes "rain (mp3)"; a name without a dot, or one not
		/// found among imported sounds, comes back unchanged.
		/// </summary>
		public static string FormatSoundNameForDisplay(string filename)
		{
			if (!string.IsNullOrEmpty(filename)) // non-blank
			{
				if (filename.Contains('.')) // is a filename, not a sound alias
				{
					// extra handling here to make it more readable: sound (ext)
					if (XResources.IsImportedSoundFile(filename))
					{
						string name = Path.GetFileNameWithoutExtension(filename);
						string ext = Path.GetExtension(filename); // with leading '.'
						if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(ext))
						{
							filename = $"{name} ({ext.TrimStart('.')})";
						}
					}
				}
			}
			return filename;
		}

		/// <summary>
		/// Example: an imported "rain.mp3" becomes "rain"; other names come back unchanged.
		/// </summary>
		public static string FormatSoundNameForDisplayShort(string filename)
		{
			if (!string.IsNullOrEmpty(filename)) // non-blank
			{
				if (filename.Contains('.')) // is a filename, not a sound alias
				{
					// extra handling here to make it more readable
					if (XResources.IsImportedSoundFile(filename))
					{
						string name = Path.GetFileNameWithoutExtension(filename);
						if (!string.IsNullOrWhiteSpace(name))
						{
							filename = name;
						}
					}
				}
			}
			return filename;
		}
	}
}
