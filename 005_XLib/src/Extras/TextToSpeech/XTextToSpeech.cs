/*
 * A base for platform speech engines that speaks one text at a time. SpeakAsync cancels any speech
 * in progress, waits its turn on a single-slot semaphore, then runs NativeSpeakAsync with a fresh
 * cancellation token. IsBusy stays true while that runs.
 */
namespace XLib.Extras.TextToSpeech
{
  public abstract class XTextToSpeech : XObject
  {
    private readonly SemaphoreSlim _semaphore;
    private CancellationTokenSource _tcsSpeech;
    ///////////////////////////////////////////////////////////////////////////

    public XTextToSpeech()
    {
      // A subclass that can speak must set this to true and override NativeSpeakAsync, whose base
      // version throws.
      IsSupported = false; // override in native (for now, by setting true)

      _semaphore = new(1, 1); // only one at a time!
    }

    public bool IsSupported { get; protected set; }

    public virtual Task NativeSpeakAsync(string text, CancellationToken cancellationToken)
    {
      throw new NotSupportedException(nameof(NativeSpeakAsync) + "()");
    }

    ///////////////////////////////////////////////////////////////////////////

    public bool IsBusy { get => Get(false); set => Set(value); }

    public async Task SpeakAsync(string text)
    {
      // Cancelling first makes a new request cut off the current one rather than queue behind it.
      // This works only if NativeSpeakAsync watches its token.
      Cancel();

      await _semaphore.WaitAsync();

      try
      {
        IsBusy = true;
        _tcsSpeech = new CancellationTokenSource();

        // Blank or whitespace text is logged as preparing the engine rather than as speech.
        XLog.InfoCat(XLog.CatSpeech,
          string.IsNullOrWhiteSpace(text) ? "Preparing speech system" : "Starting speech: '" + text + "'");
        await NativeSpeakAsync(text, _tcsSpeech.Token);
        XLog.InfoCat(XLog.CatSpeech,
          string.IsNullOrWhiteSpace(text) ? "Preparing speech system finished" : "Speech finished");
      }
      catch (Exception ex)
      {
        XLog.Error(ex);
        // Errors, including the NotSupportedException from the base NativeSpeakAsync, are logged
        // and then rethrown to the caller.
        throw;
      }
      finally
      {
        _semaphore.Release();
        _tcsSpeech = null;
        IsBusy = false;
      }
    }

    public void Cancel()
    {
      try
      {
        if (_tcsSpeech != null)
        {
          XLog.InfoCat(XLog.CatSpeech, "Cancelling speech...");
          // Only signals the token. Any exception from cancelling is swallowed, so Cancel does not
          // throw to its caller.
          _tcsSpeech?.Cancel();
        }
      }
      catch
      {
        // ignored
      }
    }
  }
}
