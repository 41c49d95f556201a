using System.IO;

namespace XLib.Native
{
    /// <summary>
    /// The platform's app storage folders; XPlatform.FileSystem holds the one the platform gives.
    /// </summary>
    public abstract class NativeFileSystem
    {
        /// <summary>Folder only this app can read and write.</summary>
        public abstract string PrivateAppStoragePath { get; }
        /// <summary>Folder for files the user can reach from other apps.</summary>
        public abstract string PublicAppStoragePath { get; }

        /// <summary>
        /// Tells the system's media browser of a new or changed file; nothing to do where there is none.
        /// </summary>
        public virtual void UpdateMediaBrowser(string filePath) { }

        /// <summary>
        /// Creates (or truncates) the file and opens it for writing.
        /// </summary>
        public virtual Stream OpenForWriting(string filePath) => File.Create(filePath);
    }
}
