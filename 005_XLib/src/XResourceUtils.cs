/*
 * Finds embedded manifest resources in an assembly by a trailing file name and returns them as a
 * stream, byte array or string. Each assembly's resource name list is cached in a static
 * dictionary on its first request. Lookup turns backslashes into dots, collects the names that end
 * with the requested name (ignoring case), and if several match, prefers one where the name is
 * preceded by a dot. Failures are logged through XLog and yield null, or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace XLib
{
	public static class XResourceUtils
	{
		/// <summary>
		/// A cache keyed by assembly, filled lazily by AssemblyResourceList.
		/// </summary>
		static Dictionary<Assembly, string[]> _resourcesByAssembly = new Dictionary<Assembly, string[]>();
	
		public static string[] AssemblyResourceList(Assembly a)
		{
			try
			{
				if (!_resourcesByAssembly.TryGetValue(a, out var list))
				{
					_resourcesByAssembly[a] = list = a.GetManifestResourceNames();
				}

				return list;
			}
			catch (Exception ex)
			{
				XLog.Error(ex, "Failed to load resource list");
				return new string[0];
			}
		}

		public static Stream GetEmbeddedResourceStream (Assembly a, string resourceFileName)
		{
			try
			{
				// Path separators become dots, following the manifest naming convention, e.g.
				// Images\logo.png becomes Images.logo.png.
				resourceFileName = resourceFileName.Replace ('\\', '.');

				var possibleResourceFiles = AssemblyResourceList(a)
					.Where(x => x.EndsWith(resourceFileName, StringComparison.OrdinalIgnoreCase))
					.ToArray();

				string resFile = null;

				if (possibleResourceFiles.Count() == 1)
				{
					resFile = possibleResourceFiles[0];
				}
				else if (possibleResourceFiles.Count() > 1)
				{
					// Because '.' is used in namespaces of file names the resource file name will be the ending of one the possibilities
					// Undo this and search for an exact match

					foreach (var res in possibleResourceFiles)
					{
						// For a request "a.png" matching both "Lib.a.png" and "Lib.data.png", only
						// "Lib.a.png" ends with ".a.png", so it is chosen.
						if (res.EndsWith("." + resourceFileName, StringComparison.OrdinalIgnoreCase))
						{
							resFile = res;
							break;
						}
					}

					if (resFile == null)
					{
						XLog.Error($"Multiple resources ending with '{resourceFileName}' found: {"\n"}{string.Join("\n", possibleResourceFiles)}");
					}
				}

				// No match, or an ambiguity that could not be resolved, returns null.
				if (resFile == null) return null;

				return a.GetManifestResourceStream(resFile);
			}
			catch (Exception ex)
			{
				XLog.Error(ex, "Failed to load resource '" + resourceFileName + "'");
				return null;
			}
		}

		public static byte[] GetEmbeddedResourceBytes(Assembly a, string resourceFileName)
		{
			try
			{
				var stream = GetEmbeddedResourceStream (a, resourceFileName);
				if (stream == null) return null;

				// The whole resource is copied into memory before the bytes are returned.
				using (var ms = new MemoryStream ()) {
					stream.CopyTo (ms);
					return ms.ToArray ();
				}
			}
			catch (Exception ex)
			{
				XLog.Error (ex);
				return null;
			}
		}

		public static string GetEmbeddedResourceString(Assembly a, string resourceFileName)
		{
			try
			{
				var stream = GetEmbeddedResourceStream(a, resourceFileName);

				if (stream == null) return null;

				using (var t = new StreamReader(stream))
				{
					return t.ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
				return null;
			}
		}
	}

	
}
