/*
 * Walks the asset tree under the "XResources" folder once and caches the path of every entry it
 * finds. Later lookups match a short or backslash-separated name against that cached list and open
 * the asset it resolves to. GetResourceNames builds the list on first use, and FindFullAssetName
 * and GetAssetFileDescriptor both read it. Any exception during the walk or while opening is
 * logged, and the result becomes an empty list or null.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Java.IO;
using File = Java.IO.File;
using XLib;

namespace XLibAndroid.Native
{
	public class AndroidResources
	{
		private readonly Context _context;

		/// <summary>
		/// Null until the first call to GetResourceNames fills it; after that it is never rebuilt.
		/// </summary>
		private List<string> _fullAssetNames;

		private object _lock = new object();

		private string AssetRootPath = "XResources";

		public AndroidResources(Context context)
		{
			this._context = context;
		}

		public List<string> GetResourceNames()
		{
			// Double-checked lock: the outer test skips locking once the cache exists, and the
			// inner test keeps two threads from both walking the assets.
			if (_fullAssetNames == null)
			{
				lock (_lock)
				{
					if (_fullAssetNames == null)
					{
						try
						{
							List<string> names = new List<string>();
							AssetManager assets = _context.Resources.Assets;
							AppendAssetNames(names, assets, AssetRootPath);
							_fullAssetNames = names;
						}
						catch (Exception ex)
						{
							XLog.Error(ex);
							// An empty list is cached on failure, so the walk is not retried and
							// lookups simply find nothing.
							_fullAssetNames = new List<string>();
						}
					}
				}
			}
			return _fullAssetNames;
		}

		public AssetFileDescriptor GetAssetFileDescriptor(string assetName)
		{
			try
			{
				string text = FindFullAssetName(assetName);
				if (text == null)
				{
					return null;
				}
				return _context.Assets.OpenFd(text);
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				return null;
			}
		}

		private void AppendAssetNames(List<string> list, AssetManager assets, string path)
		{
			try
			{
				string[] array = assets.List(path);
				if (array != null && array.Length != 0)
				{
					// With an empty root path, entries are added without a prefix, and every entry
					// is recursed into with no extension test.
					if (string.IsNullOrEmpty(path))
					{
						string[] array2 = array;
						foreach (string item in array2)
						{
							list.Add(item);
						}
						string[] array3 = array;
						foreach (string path2 in array3)
						{
							AppendAssetNames(list, assets, path2);
						}
					}
					else
					{
						string[] array4 = array;
						foreach (string item2 in array4)
						{
							list.Add(path + File.Separator + item2);
						}
						string[] array5 = array;
						foreach (string text in array5)
						{
							// An entry whose fourth-from-last character is '.' counts as a file
							// with a three-letter extension and is not descended into. For
							// example, "a.png" (length 5, '.' at index 1) is skipped, while "img"
							// (length 3) is listed.
							if (text.Length <= 4 || text[text.Length - 4] != '.')
							{
								AppendAssetNames(list, assets, path + File.Separator + text);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		public string FindFullAssetName(string assetName)
		{
			// Matching ignores case and compares suffixes, and the first hit in walk order wins.
			// For example, "Images\Logo.PNG" becomes "images/logo.png" and matches
			// "XResources/Images/logo.png".
			string text = assetName.Replace("\\", File.Separator).ToLower();
			List<string> resourceNames = GetResourceNames();
			foreach (string item in resourceNames)
			{
				if (item.ToLower().EndsWith(text))
				{
					return item;
				}
			}
			return null;
		}
	}
}
