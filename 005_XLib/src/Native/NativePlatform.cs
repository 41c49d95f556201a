/*
 * Defines the abstract base that each platform host subclasses to give the library its file
 * system, settings, bitmaps, text measuring, audio, clipboard, file pickers and permissions.
 * Abstract members must be overridden. Virtual members supply a fallback when they are not: some
 * log through XLog and return false, null or a finished task, some do nothing, and the two picker
 * bases throw. Support flags, such as SupportsVibrate, default to false, so callers can check
 * before calling the matching member. The picker helpers only choose a filter for the current
 * platform and pass it to PickFile or PickFileForSaving, so a subclass that overrides those two
 * also gets every helper.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using XLib.Drawing;
using XLib.Extras.TextToSpeech;
using XLib.IO;
using XLib.Views;

namespace XLib.Native
{
    public abstract class NativePlatform
    {
        /// <summary>Xamarin application context (MainActivity or MainPage, etc.) </summary>
        public virtual object ApplicationContext { get; }

        public abstract NativeFileSystem NativeFileSystem { get; }
        /// <summary>
        /// Each platform supplies its own settings store; the base has no fallback here.
        /// </summary>
        public abstract ISettings AppSettings(bool createIfNotExists, string path, string appSettingsFileExtension);

        /// <summary>
        /// Without an override, both NewBitmap overloads and AppScreenshot log an error and return
        /// null, so callers must handle a null bitmap.
        /// </summary>
        public virtual XBitmap NewBitmap() { XLog.Error("XBitmap is not implemented on this platform."); return null; }
        public virtual XBitmap NewBitmap(int w, int h) { XLog.Error("XBitmap is not implemented on this platform."); return null; }
        public virtual XBitmap AppScreenshot() { XLog.Error("AppScreenshot is not implemented on this platform."); return null; }
        public abstract XFontMetrics GetFontMetrics(XFont xFont);
        public abstract Size MeasureText(XFont xFont, string text, int maxWidth, bool multiline);

        public abstract XGraphicsPath NewGraphicsPath();

        /// <summary>
        /// The default logs "not supported" even when only asked whether support exists, so each
        /// query adds a log entry before returning false.
        /// </summary>
        public virtual bool SupportsOpenSystemDialog(SystemDialog whichDialog) { XLog.NotSupported(this, $"SystemDialog.{whichDialog}"); return false; }
        public virtual bool OpenSystemDialog(SystemDialog whichDialog) { XLog.NotSupported(this, $"SystemDialog.{whichDialog}"); return false; }

        /// <summary>
        /// These Supports flags pair with the members that follow them. The defaults are false, and
        /// the matching actions do nothing or only log, so check the flag first.
        /// </summary>
        public virtual bool SupportsVibrate => false;
        public virtual void Vibrate(params long[] milliseconds) { }

        public virtual bool SupportsKeepScreenOn => false;
        /// <summary>
        /// Setter-only: the base gives no way to read the value back, and its setter only logs.
        /// </summary>
        public virtual bool KeepScreenOn { set => XLog.NotSupported(this, "KeepScreenOn"); }

        public virtual bool SupportsHideSystemBars => false;
        public virtual bool HideSystemBars { set => XLog.NotSupported(this, "HideSystemBars"); }

        public virtual bool SupportsViewAppMarketPage => false;
        public virtual void ViewAppMarketPage() { }

        public abstract bool IsNetworkAvailable();
        /// <summary>
        /// Support is asked per file path, so an override can accept some files and refuse others.
        /// </summary>
        public virtual bool SupportsOpenWithDefaultApp(string fullFilePath) => false;
        public virtual void OpenWithDefaultApp(string fullFilePath) { }

        public virtual void PlayAudioResource(string resourceName, bool looped) { }
        public virtual void PlayAudioFile(string fullFilePath, bool looped) { }
        public virtual void StopAudio() { }
        public virtual bool IsPlayingAudio() { return false; }

        /// <summary>
        /// Returns null rather than an empty list when not overridden, so callers must null-check
        /// before iterating.
        /// </summary>
        public virtual List<string> GetSystemSoundNames(XSystemSoundType soundType = XSystemSoundType.All, bool onlyAvailable = false) { return null; }
        public virtual XSystemSoundType GetSystemSoundType(string systemSoundName) { return XSystemSoundType.Unknown; }
        /// <summary>
        /// The base ignores loopTimes and waitToComplete, logs, and returns false.
        /// </summary>
        public virtual bool PlaySystemSound(string systemSoundName, int loopTimes = -1, bool waitToComplete = false) { XLog.NotSupported(this, "PlaySystemSound"); return false; }
        public virtual void StopSystemSound() { }

        public abstract System.IO.Stream OpenAssetStream(string assetName);

        public abstract void LogMessage(XLogLevel xLogLevel, string text);

        /// <summary>
        /// A get-only auto-property with no initializer, so it is null unless a subclass overrides
        /// it.
        /// </summary>
        public virtual string OSVersion { get; }
        public abstract string PlatformOS { get; }
        public abstract string DeviceModel { get; }

        public virtual void HideSoftKeyboard() { }

        public virtual bool SupportsClipboard => false;
        /// <summary>
        /// The clipboard defaults log and return Task.CompletedTask, so awaiting them on an
        /// unsupported platform finishes quietly without copying anything; check SupportsClipboard
        /// first.
        /// </summary>
        public virtual Task SetClipboardTextAsync(string text) { XLog.NotSupported(this, "SetClipboardTextAsync"); return Task.CompletedTask; }
        public virtual Task SetClipboardHtmlAsync(string html, string plainText) { XLog.NotSupported(this, "SetClipboardHtmlAsync"); return Task.CompletedTask; }
        public virtual Task SetClipboardImageAsync(XBitmap image) { XLog.NotSupported(this, "SetClipboardImageAsync"); return Task.CompletedTask; }

        // Text-To-Speech
        public bool SupportsTextToSpeech => GetTextToSpeech() != null && GetTextToSpeech().IsSupported;
        /// <summary>
        /// SupportsTextToSpeech relies on this returning null when text-to-speech is absent. It
        /// calls this method twice: once for the null check and once to read IsSupported.
        /// </summary>
        public virtual XTextToSpeech GetTextToSpeech() { return null; }

        // File Pickers

        /// <summary>Pick a file</summary>
        /// <param name="filters">Allowed file types in format "File types, separated by semicolons (*.type1;*.type2)|*.type1;*.type2|All files (*.*)|*.*"</param>
        /// <param name="title">Custom title for the file picker</param>
        /// <returns>The chosen file or null if cancelled</returns>
        public virtual Task<XFileData> PickFile(string[] filters = null, string title = null) { XLog.NotSupported(this, "PickFile"); throw new NotImplementedException("PickFile: Platform not supported"); }

        // Picker API helpers
        public Task<XFileData> PickImageFile(string title = null)
        {
            // Android gets MIME types, and Windows gets "description|pattern" pairs as separate
            // array entries. On any other platform the throw expression raises
            // NotSupportedException directly from this call, because the method is not async and
            // does not return a faulted task.
            var filters = XPlatform.IsAndroid ? new[] { "image/*" }
                        : XPlatform.IsWindows ? new[] { "Image files (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png", "All files (*.*)|*.*" }
                        : throw new NotSupportedException("PickImageFile: Platform not supported");
            // Unless a subclass overrides PickFile, the base throws NotImplementedException here.
            return PickFile(filters, title);
        }
        public Task<XFileData> PickAudioFile(string title = null)
        {
            var filters = XPlatform.IsAndroid ? new[] { "audio/*" }
                        : XPlatform.IsWindows ? new[] { "Audio files (*.mp3;*.wav)|*.mp3;*.wav", "All files (*.*)|*.*" }
                        : throw new NotSupportedException("PickAudioFile: Platform not supported");
            return PickFile(filters, title);
        }
        public Task<XFileData> PickCsvFile(string title = null)
        {
            // All three CSV MIME types go to the picker, so a file labelled with any of them can
            // be chosen.
            var filters = XPlatform.IsAndroid ? new[] { "text/csv", "text/comma-separated-values", "application/csv" }
                        : XPlatform.IsWindows ? new[] { "CSV files (*.csv)|*.csv", "All files (*.*)|*.*" }
                        : throw new NotSupportedException("PickCsvFile: Platform not supported");
            return PickFile(filters, title);
        }

        /// <summary>Pick a save file</summary>
        /// <param name="suggestedFileName">Default filename including extension e.g. "image.jpg"</param>
        /// <param name="filter">File type allowed for saving e.g. "image/jpeg" or "JPEG files (*.jpg)|*.jpg|All files (*.*)|*.*"</param>
        /// <param name="title">Custom title for the file picker</param>
        /// <param name="returnBase64Data">XFileData.Base64Data will hold Base64 encoded file data that can be saved with such as: await PlatformManager.GetPlatform().NativeFileSystem.WriteAllBytesAsync();</param>
        /// <returns>The chosen file to save to or null if cancelled</returns>
        public virtual Task<XFileData> PickFileForSaving(string suggestedFileName, string filter, string title = null, bool returnBase64Data = false)
        { XLog.NotSupported(this, "PickFileForSaving"); throw new NotImplementedException("PickFileForSaving: Platform not supported"); }

        // Picker API helpers
        public Task<XFileData> PickCsvFileForSaving(string suggestedFileName, string title = null, bool returnBase64Data = false)
        {
            // The save helpers pass one filter string. On Windows that string holds both the CSV
            // pair and the "All files" pair, joined by '|', unlike PickCsvFile, which passes them
            // as two array entries.
            var filter = XPlatform.IsAndroid ? "text/csv"
                 : XPlatform.IsWindows ? "CSV files (*.csv)|*.csv|All files (*.*)|*.*"
                 : throw new NotSupportedException("PickCsvFileForSaving: Platform not supported");
            // Reaches the virtual PickFileForSaving, whose base logs and throws
            // NotImplementedException when not overridden.
            return PickFileForSaving(suggestedFileName, filter, title, returnBase64Data);
        }
        public Task<XFileData> PickHtmlFileForSaving(string suggestedFileName, string title = null, bool returnBase64Data = false)
        {
            var filter = XPlatform.IsAndroid ? "text/html"
                 : XPlatform.IsWindows ? "HTML files (*.html)|*.html|All files (*.*)|*.*"
                 : throw new NotSupportedException("PickHtmlFileForSaving: Platform not supported");
            return PickFileForSaving(suggestedFileName, filter, title, returnBase64Data);
        }
        public Task<XFileData> PickPdfFileForSaving(string suggestedFileName, string title = null, bool returnBase64Data = false)
        {
            var filter = XPlatform.IsAndroid ? "application/pdf"
                 : XPlatform.IsWindows ? "PDF files (*.pdf)|*.pdf|All files (*.*)|*.*"
                 : throw new NotSupportedException("PickPdfFileForSaving: Platform not supported");
            return PickFileForSaving(suggestedFileName, filter, title, returnBase64Data);
        }

        // Permissions

        // Android system permissions refer to: https://developer.android.com/reference/android/Manifest.permission
        // Android 6.0 (API level 23) and higher, where users grant permissions to apps while they're running, not when they install the app
        public virtual bool HasPermission(XPermission permission) { return true; }
        /// <summary>
        /// This matches HasPermission returning true by default: it logs, then calls the callback
        /// with the same array and true. Code that waits for the callback therefore carries on
        /// where there is no permission model, and a null callback is skipped.
        /// </summary>
        public virtual void RequestPermissions(XPermission[] permissions, Action<XPermission[], bool> onPermissionRequestComplete = null) { XLog.NotSupported(this, "RequestPermission"); onPermissionRequestComplete?.Invoke(permissions, true); }
    }
}
