using System.Text;

namespace XLib.IO
{
  // XFile static class
  public static class XFile
  {
    ///////////////////////////////////////////////////////////////////////////
    // Constants and static fields

    private static readonly object _lock = new object();

    /// <summary>
    /// volatile so a thread that skips the lock in UTF8Unmarked still sees a fully built encoding,
    /// not a half-published one.
    /// </summary>
    private static volatile Encoding _utf8EncodingWithoutMarkers;


    ///////////////////////////////////////////////////////////////////////////
    // Static methods

    /// <summary>
    /// Special pass-thru method to ensure that shared updated files get recognized by the Android
    /// Media Library cache.
    /// Note that you must specify FileShare.ReadWrite if you use it with a locking storage write,
    /// (eg. write file with using, then call this after done, after using)
    /// </summary>
    public static StreamWriter CreateText(string path, bool useUTF8WithBOM = false)
    {
      // Always overwrites (append is false). Encoding.UTF8 writes a BOM; the default UTF8Unmarked
      // writes none.
      return new StreamWriter(path, false, useUTF8WithBOM ? Encoding.UTF8 : UTF8Unmarked);
    }

    /// <summary>
    /// Special pass-thru method to allow us to open a StreamReader with ReadWrite share.
    /// (so we can notice changes and read the files later...)
    /// </summary>
    public static StreamReader OpenTextShareReadWrite(string filename, bool detectEncodingFromBOM = true)
    {
      // FileShare.ReadWrite lets other handles keep writing the file while this reader stays open.
      var stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
      return new StreamReader(stream, detectEncodingFromBOM);
    }

    // This replaces native .NET version which is BROKEN under Android... (sorta returns null)
    public static string ReadAllTextShareReadWrite(string path)
    {
      // Same sharing as OpenTextShareReadWrite, so a file held open by a writer can still be read
      // in full.
      using (var r = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
      {
        return r.ReadToEnd();
      }
    }

    // This replaces native .NET version which is BROKEN (needs app restart to read written changes)
    public static void WriteAllText(string path, string text, bool append = false)
    {
      // Ensure folder exists, this can not fail... (more than once)
      string dir = Path.GetDirectoryName(path);
      // GetDirectoryName gives null for a root and empty for a bare filename; neither needs a
      // folder created.
      if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
        Directory.CreateDirectory(dir);

      // NOTE: Found that while .NET will happily create required directories, it does NOT
      // cause Android to allow writing to the new directory (without perms). It's not so trivial
      // either, as the perms change after the directory is created (sigh)...

      // Update timestamp and update media browser
      bool update = !File.Exists(path);
      var mode = append ? FileMode.Append : FileMode.Create;

      // FileShare.Read lets readers opened with ReadWrite sharing keep reading during the write.
      using (var stream = File.Open(path, mode, FileAccess.Write, FileShare.Read))
      {
        using (var writer = new StreamWriter(stream, UTF8Unmarked))
        {
          writer.Write(text);
        }
      }
      // Runs after both usings have closed, so the content is flushed and the handle released
      // before the media scan.
      if (update)
        UpdateMediaBrowser(path);
    }

    // -------------------------------------------------------------------------

    /// <summary>
    /// Special pass-thru method to ensure that updated shared files get recognized by the Android
    /// Media Library cache.
    /// </summary>
    public static void UpdateMediaBrowser(string path)
    {
      // Does nothing when no native platform or file system is registered.
      XPlatform.Native?.NativeFileSystem?.UpdateMediaBrowser(path);
    }

    // -------------------------------------------------------------------------

    /// <summary>
    /// Microsoft doco: “The actual encoding will be UTF-8 encoding without the
    /// Unicode byte order mark (BOM).”
    /// This override exposes a singleton cached UTF8 no marker encoding.
    /// (So we don't save the BOM - that's a Notepad invention)
    /// </summary>
    public static Encoding UTF8Unmarked
    {
      get
      {
        // Double-checked: the outer test skips the lock once set; the inner test stops two threads
        // both creating it.
        if (_utf8EncodingWithoutMarkers == null)
          lock (_lock)
            if (_utf8EncodingWithoutMarkers == null)
              _utf8EncodingWithoutMarkers = new UTF8Encoding(false, false);
        return _utf8EncodingWithoutMarkers;
      }
    }

    /// <summary>
    /// .NET does not throw for passing filenames with invalid characters.
    /// However it is then impossible to get OS APIs to accept them consistently.
    /// </summary>
    public static string ReplaceInvalidFilenameChars(string filename, char replaceChar = '_')
    {
      // Null or empty is returned unchanged. Invalid characters depend on the platform; '/' is
      // invalid everywhere, so "a/b.txt" becomes "a_b.txt".
      if (!string.IsNullOrEmpty(filename))
        foreach (var ch in Path.GetInvalidFileNameChars())
          if (filename.Contains(ch))
            filename = filename.Replace(ch, replaceChar);
      return filename;
    }
  }
}
