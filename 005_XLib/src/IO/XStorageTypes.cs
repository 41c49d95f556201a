namespace XLib.IO
{
  public static class XStorageTypes
  {
    /// <summary>
    /// Specific prefixes must come before general ones. For example,
    /// "com.android.externalstorage.documents" would otherwise read as "Android storage provider".
    /// Returns null for anything unmatched, such as relative paths.
    /// </summary>
    public static string GetFriendlyName(string pathAndFilename)
    {
      string provider;
      if (IsAndroidContentProvider(pathAndFilename, out provider))
      {
        if (provider.StartsWith("com.android.externalstorage.documents"))
          return "Local Storage";

        if (provider.StartsWith("com.android."))
          return "Android storage provider";

        if (provider.StartsWith("com.google.android.apps.docs.storage"))
          return "Google Drive";

        if (provider.StartsWith("com.google."))
          return "Google storage provider";

        if (provider.StartsWith("com.dropbox.android"))
          return "Dropbox";

        if (provider.StartsWith("com.microsoft.skydrive"))
          return "OneDrive";

        if (provider.StartsWith("com.microsoft.onedrive"))
          return "OneDrive";

        if (provider.StartsWith("com.microsoft."))
          return "Microsoft storage provider";

        // General catch all
        return "Storage provider (" + provider + ")";
      }

      // Tested before IsLocalFile, because "//server" also starts with '/'.
      if (IsUNC(pathAndFilename))
        return "UNC Path";

      // Some ignored paths, eg. SD card storage which is removable...
      if (IsLocalFile(pathAndFilename))
        return "Local Storage";

      return null;
    }

    // NOTE: Our paths get changed when Storage mode changes
    // but we can still guestimate by detecting this
    public static bool IsUNC(string pathAndFilename)
    {
      // Only the forward-slash form counts; "\\server" is reported as local by IsLocalFile.
      return pathAndFilename.StartsWith(@"//");
    }

    public static bool IsLocalFile(string pathAndFilename)
    {
      // A drive path needs more than two characters: "C:\x" counts, "C:" alone does not.
      return (!IsUNC(pathAndFilename) && (pathAndFilename.StartsWith('/') || pathAndFilename.StartsWith('\\')))
        || (pathAndFilename.Length > 2 && char.IsAsciiLetter(pathAndFilename[0]) && pathAndFilename[1] == ':');
    }

    // NOTE: Only Android gives paths with this scheme at the moment
    // One time copy them locally if using SaveMode=LocalStorage
    public static bool IsAndroidContentProvider(string pathAndFilename, out string provider)
    {
      if (pathAndFilename.StartsWith(@"content:"))
      {
        var options = new UriCreationOptions { DangerousDisablePathAndQueryCanonicalization = true };
        if (Uri.TryCreate(pathAndFilename, options, out var uri))
        {
          provider = uri.Authority; // "com.android.providers.media.documents"
          return true;
        }
      }
      // Also reached when the "content:" prefix is present but the URI fails to parse.
      provider = null;
      return false;
    }
  }
}
