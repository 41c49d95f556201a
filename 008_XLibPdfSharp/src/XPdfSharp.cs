/*
 * Installs the embedded-font resolver into PdfSharp's global settings, except on Windows, where it
 * only marks itself initialised. A caller that finds the lock held waits for the running setup to
 * finish instead of repeating it.
 */
#nullable enable

using XLib;
using XLib.Threading;
using PdfSharp.Fonts;

namespace XLibPdfSharp
{
    public static class XPdfSharp
    {
        private static bool _initialised = false;
        private static XAsyncLock _asyncLock = new();

        public static async Task InitAsync()
        {
            if (_initialised)
                return;

            if (XPlatform.IsWindows)
            {
                _initialised = true;
                return;
            }

            if (!_asyncLock.TryLock())
            {
                await _asyncLock.WaitForUnlockAsync();
                return;
            }

            try
            {
                // Building the resolver reads the font resources, so that work runs on a worker
                // thread.
                await Task.Run<IFontResolver> (() =>
                {
                    IFontResolver fontResolver = new XFontResolver();
                    GlobalFontSettings.FontResolver = fontResolver;
                    return fontResolver;
                });  
            }
            catch (Exception ex) 
            {
                XLog.Error(ex);
            }
            finally
            {
                // Set even after a failure, so later calls return at once and never retry.
                _initialised = true;
                _asyncLock.Unlock();
            }
        }
    }
}
