using System.Text;

namespace XLib.IO
{
  /// <summary>
  /// Each GetStream call opens a new stream through the factory. The caller owns that stream and
  /// must dispose it.
  /// </summary>
  public sealed class XFileData : IDisposable
  {
    private string _fileName;
    private string _filePath;
    private bool _isDisposed = false;
    /// <summary>
    /// Called at most once, with true from Dispose and false from the finalizer.
    /// </summary>
    private readonly Action<bool> _dispose;
    private readonly Func<Stream> _streamGetter;

    ///////////////////////////////////////////////////////////////////////////

    public readonly bool ForSaving;

    public XFileData(string filePath, string fileName, bool forSaving, Func<Stream> streamGetter, Action<bool> dispose = null)
    {
      _filePath = filePath;
      _fileName = fileName;
      this.ForSaving = forSaving;
      _dispose = dispose;
      _streamGetter = streamGetter;
    }

    /// <summary>
    /// Copies from the current position to the end. The input is not disposed here.
    /// </summary>
    internal static byte[] ReadFully(Stream input)
    {
      using var ms = new MemoryStream();

      input.CopyTo(ms);
      return ms.ToArray();
    }

    /// <summary>
    /// Slow receive data from open reader
    /// </summary>
    public byte[] DataArray
    {
      get
      {
        XLog.Assert(ForSaving == false, "DataArray", "DataArray");
        // Each read opens a fresh stream and loads the whole content into memory.
        using var stream = GetStream();
        return ReadFully(stream);
      }
    }

    /// <summary>
    /// FileName and FilePath throw once disposed, like GetStream.
    /// </summary>
    public string FileName => _isDisposed
      ? throw new ObjectDisposedException(null) : _fileName;

    public string FilePath => _isDisposed
      ? throw new ObjectDisposedException(null) : _filePath;

    ///////////////////////////////////////////////////////////////////////////

    public Stream GetStream()
    {
      if (_isDisposed)
        throw new ObjectDisposedException(null);
      return _streamGetter();
    }

    public async Task WriteTextFileAsync(string fileText)
    {
      await WriteTextFileAsync(fileText, XFile.UTF8Unmarked);
    }

    /// <summary>
    /// The stream and writer are disposed when this method returns. FilePath throws if this object
    /// is already disposed.
    /// </summary>
    public async Task WriteTextFileAsync(string fileText, Encoding encoding)
    {
      using var stream = GetStream();
      using var writer = new StreamWriter(stream, encoding);
      await writer.WriteAsync(fileText);

      // Special pass-thru method to ensure file gets recognized by Android
      XPlatform.FileSystem.UpdateMediaBrowser(FilePath);
    }

    public async Task CopyToAsync(string filename)
    {
      using var input = GetStream();
      // FileMode.Create overwrites an existing target file.
      using var output = new FileStream(filename, FileMode.Create);
      await input.CopyToAsync(output);

      // Special pass-thru method to ensure file gets recognized by Android
      XPlatform.FileSystem.UpdateMediaBrowser(filename);
    }

    ///////////////////////////////////////////////////////////////////////////
    // Dispose pattern

    public void Dispose()
    {
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }

    // Dispose(bool disposing) executes in two distinct scenarios...
    // If disposing equals true, the method has been called directly or indirectly by a user's code.
    // Managed and unmanaged resources can be disposed.
    //
    // If disposing equals false, the method has been called by the runtime from inside the finalizer
    // and you should not reference other objects.
    // Only unmanaged resources can be disposed.
    private void Dispose(bool disposing)
    {
      // Check to see if Dispose has already been called.
      if (_isDisposed) return;

      // Set before the callback runs, so a repeat or re-entrant call returns early.
      _isDisposed = true;

      _dispose?.Invoke(disposing);
    }

    // This finalizer will run only if the Dispose method does not get called.
    ~XFileData()
    {
      // Do not re-create Dispose clean-up code here.
      // Calling Dispose(disposing: false) is optimal in terms of readability and maintainability.
      Dispose(disposing: false);
    }

    ///////////////////////////////////////////////////////////////////////////

    public static XFileData ForReading(string pathAndFilename)
    {
      // The display name is the last path segment, e.g. "/a/b/c.txt" gives "c.txt".
      string filename = Path.GetFileName(pathAndFilename);
      return new(pathAndFilename, filename, false,
        () => File.OpenRead(pathAndFilename), (x) => { }); // no dispose
    }

    public static XFileData ForWriting(string pathAndFilename)
    {
      string filename = Path.GetFileName(pathAndFilename);
      // Every GetStream call truncates the file, because the factory uses FileMode.Create.
      return new(pathAndFilename, filename, true,
        () => File.Open(pathAndFilename, FileMode.Create, FileAccess.ReadWrite),
        (x) => { }); // no dispose
    }
  }
}
