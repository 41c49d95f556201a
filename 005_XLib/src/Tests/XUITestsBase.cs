using XLib;
using XLib.Drawing;
using XLib.Views;
using XLib.Services;
using XLib.Services.DeviceOrientation;
using System.Diagnostics;

namespace XLib.Tests {
    /// <summary>
    /// XTestsBase UI subclass
    /// </summary>
    public abstract class XUITestsBase : XTestsBase {
        /// <summary> Flag to disable saving screenshots during runs (default false) (used by autotest runs) </summary>
        public static bool DisableScreenshots = false;

        /// <summary> Optional sub-dir for screenshots, e.g. "Android", "iOS" or "Desktop" (default null to not use a sub-dir) </summary>
        public static string? ScreenshotsSubDir = null;

        /// <summary>
        /// RunVH clears this for the second, horizontal pass so the vertical screenshots are kept.
        /// </summary>
        protected bool DeletePreviousScreenshots = true;

        /// <summary>
        /// Use orientation suffix ("-V" or "-H") in CurrentOrientationSuffix (default true).
        /// </summary>
        public bool UseOrientationSuffix = true;

        public XUITestsBase() {
            // UI mode makes Run go asynchronous and makes assertions throw.
            this.UITestMode = true;
            this.UseOrientationSuffix = true;
        }

        /// <summary>
        /// A missing child counts as a failed assertion, and null is still returned, so callers
        /// must check the result.
        /// </summary>
        public XView? ChildViewWithName(XView parentView, string viewName) {
            XView? childView = parentView.ChildViewWithName(viewName);
            Assert(childView != null, "Find view with name {0}", viewName);
            return childView;
        }

        public XView? ChildViewWithText(XView parentView, string viewText) {
            XView? childView = parentView.ChildViewWithText(viewText);
            Assert(childView != null, "Find view with text '{0}'", viewText);
            return childView;
        }

        public XView? ChildViewWithType(XView parentView, Type viewType) {
            XView? childView = parentView.ChildViewWithType(viewType);
            Assert(childView != null, "Find view with type {0}", viewType);
            return childView;
        }


        public void ClickAndPause(XView btn) {
            WriteLine("Click button " + DisplayName(btn));
            // The click event is sent on the UI thread and the call waits for it.
            XObject.RunOnUIThreadAndWait(() => {
                btn.Notify(new XViewUIEventArgs(btn, XViewUIEventType.Click));
            });
            Pause();
        }

        public void SetTextAndPause(XView view, string text) {
            WriteLine("Set Text of {0} to: '{1}'", view.Name, text);
            // The text is set on the UI thread and the call waits for it, so the pause starts
            // after the view has changed.
            XObject.RunOnUIThreadAndWait(() => {
                view.Text = text;
            });
            Pause();
        }

        public void SelectItemAndPause(XListView listView, int itemIndex) {
            // The index is set on the UI thread and the call waits for it.
            XObject.RunOnUIThreadAndWait(() => {
                listView.SelectedItemIndex = itemIndex;
            });
            Pause();
        }


        protected string DisplayName(XView view) {
            string s = "";
            if (view.Name.Length > 0) s += view.Name;
            if (view.Text.Length > 0) s += " '" + view.Text + "'";
            // TrimStart removes the leading space when the view has text but no name.
            return s.TrimStart();
        }


        /// <summary>
        /// Run all UI tests in V(ertical) and H(orizontal) orientations,
        /// and pause and delay to make things more visible to user.
        /// </summary>
        public async Task RunVH(string? testNamesStartingWith = null) {
            // All screenshots and subfolders are deleted once up front; the two passes below then
            // keep theirs.
            GlobalDeleteScreenshots();

            IDeviceOrientation? deviceOrientation = XServices.GetRequired<IDeviceOrientation>();
            // The early return covers the case where the service resolves to null.
            if (!XLog.AssertNotNull(deviceOrientation, "deviceOrientation", "RunVH")) return;

            // Save current tests settings
            XOrientation saveOrientation = deviceOrientation.CurrentOrientation;

            // Run and show totals in Vertical orientation first, without showing results
            if (deviceOrientation.CurrentOrientation != XOrientation.Vertical) {
                XObject.RunOnUIThreadAndWait(() => {
                    deviceOrientation.ChangeOrientation(XOrientation.Vertical);
                });
                // The 2000 ms pauses give the UI time to settle after each orientation change.
                await XObject.PauseAsync(2000);
            }

            bool saveShowTestResults = ShowTestResults;
            // Results are hidden for the first pass so only the combined total is shown at the
            // end, after the second pass.
            ShowTestResults = false;
            InitTestResults = true;
            XTestsBase.DeleteDatedLogFiles = true;
            DeletePreviousScreenshots = true;
            await RunAsync(testNamesStartingWith);
            ShowTestResults = saveShowTestResults;

            // Run and show totals in Horizontal orientation second, IF first test was OK
            if (TotalFailures == 0) {
                await XObject.PauseAsync(2000);
                XObject.RunOnUIThreadAndWait(() => {
                    deviceOrientation.ChangeOrientation(XOrientation.Horizontal);
                });
                await XObject.PauseAsync(2000);
                // Totals carry over, so the final summary covers both orientations.
                InitTestResults = false;
                XTestsBase.DeleteDatedLogFiles = false;
                DeletePreviousScreenshots = false;
                await RunAsync(testNamesStartingWith);
            }
            else {
                if (ShowTestResults) ShowTestTotals();
            }

            // Cleanup
            InitTestResults = true;
            XTestsBase.DeleteDatedLogFiles = true;

            if (deviceOrientation.CurrentOrientation != saveOrientation) {
                // Restore orientation
                await XObject.PauseAsync(2000);
                XObject.RunOnUIThreadAndWait(() => {
                    deviceOrientation.ChangeOrientation(saveOrientation);
                });
                await XObject.PauseAsync(2000);
            }
        }

        protected override void OnTestsStarted() {
            base.OnTestsStarted();
            // This runs after base.OnTestsStarted, so the dated logs are removed before the
            // screenshots.
            if (DeletePreviousScreenshots) DeleteScreenshots();
        }

        /// <summary>
        /// Save a screenshot with the given base name.
        /// The full filename is the basename plus ".png", in the screenshots folder.
        /// </summary>
        public void SaveScreenshot(string basename, XView? view = null) {
            string filename = System.IO.Path.Combine(GetScreenshotsPath(), basename + ".png");
            // Any existing file is deleted first, so File.Exists below reflects this save only.
            if (File.Exists(filename)) File.Delete(filename);
            SaveScreenshotToFile(filename, view);
        }

        /// <summary>
        /// Save a screenshot with the given base name plus ".png", in the screenshots folder.
        /// If usePlatformAppScreenshot is true, uses the platform app screenshot, otherwise uses the app view.
        /// </summary>
        public void SaveScreenshot(string basename, bool usePlatformAppScreenshot) {
            if (DisableScreenshots) return;
            string filename = System.IO.Path.Combine(GetScreenshotsPath(), basename + ".png");
            if (File.Exists(filename)) File.Delete(filename);
            SaveScreenshotToFile(filename, null, usePlatformAppScreenshot);
        }

        public void SaveScreenshotToFile(string filename, XView? view = null, bool usePlatformAppScreenshot = false) {
            if (DisableScreenshots) return;
            // Off the UI thread, the call re-enters itself on the UI thread and the Pass or Fail
            // is recorded from there.
            if (!XObject.OnUIThread) {
                // Pause before taking screenshot in case there was an animation, like an Alert,
                // then take the screenshot on the UI thread
                Pause();
                XObject.RunOnUIThreadAndWait(() => {
                    SaveScreenshotToFile(filename, view, usePlatformAppScreenshot);
                });
                return;
            }
            try {
                XLog.Info("Taking screenshot");
                XBitmap? bmp;
                if (usePlatformAppScreenshot) {
                    bmp = XPlatform.AppScreenshot();
                }
                else {
                    // With no view given, the whole app view is captured.
                    if (view == null) view = XPlatform.Application.AppView;
                    bmp = view.ToBitmap();

                }
                if (!XLog.AssertNotNull(bmp, "bmp", "SaveScreenshotToFile")) return;

                XLog.Info($"Saving {(usePlatformAppScreenshot ? "app" : "view")} screenshot {bmp.Width}x{bmp.Height} to {filename}");
                bmp.Save(filename);
                bmp.Dispose();
            }
            catch (Exception ex) {
                XLog.Error(ex);
            }
            // The result is judged by whether the file exists, so an exception that left an
            // earlier file in place would still pass.
            if (File.Exists(filename))
                Pass("Screenshot saved to file");
            else
                Fail("Failed to save screenshot");
        }

        public void DeleteScreenshots() {
            GlobalDeleteScreenshots(null);
        }

        /// <summary>
        /// Get current orientation. Returns XOrientation.Horizontal or XOrientation.Vertical.
        /// </summary>
        public XOrientation CurrentOrientation {
            get {
                return XPlatform.DeviceOrientation;
            }
        }

        /// <summary>
        /// Get current suffix "-V" or "-H", or "" if UseOrientationSuffix is false.
        /// </summary>
        public string CurrentOrientationSuffix {
            get {
                if (UseOrientationSuffix) {
                    // Any orientation other than Vertical is reported as horizontal.
                    if (XPlatform.DeviceOrientation != XOrientation.Vertical)
                        return "-H";
                    else
                        return "-V";
                }
                else
                    return "";
            }
        }


        public void DeleteScreenshotsWithSuffix(string filenameEndsWith) {
            if (!XLog.Assert(!string.IsNullOrWhiteSpace(filenameEndsWith), "DeleteScreenshotsWithSuffix")) return;

            Stopwatch stopwatch = Stopwatch.StartNew();

            string[] filenames = Directory.GetFiles(GetScreenshotsPath());
            int n = 0;
            foreach (var filename in filenames) {
                // The suffix match ignores case and looks at the name without its extension, so
                // "Main-H.png" matches "-h".
                if (Path.GetFileNameWithoutExtension(filename).ToLowerInvariant().EndsWith(filenameEndsWith.ToLowerInvariant())) {
                    XLog.Info("Deleting: " + filename);
                    File.Delete(filename);
                    n++;
                }
            }
            if (n > 0) {
                XLog.Info($"Deleted {n} screenshots in {stopwatch.ElapsedMilliseconds}ms");
                XPlatform.NotificationMessage($"{n} screenshots deleted with suffix '{filenameEndsWith}'");
            }
        }

        public static void GlobalDeleteScreenshots(string? filenamesStartingWith = null) {
            Stopwatch stopwatch = Stopwatch.StartNew();

            // With no prefix, every .png in the folder and its subfolders is deleted, followed by
            // the subfolders themselves.
            string[] filenames = Directory.GetFiles(GetScreenshotsPath(), "*.png", SearchOption.AllDirectories);
            int n = 0;
            foreach (var filename in filenames) {
                // The prefix match ignores case.
                if (filenamesStartingWith == null || Path.GetFileNameWithoutExtension(filename).ToLowerInvariant().StartsWith(filenamesStartingWith.ToLowerInvariant())) {
                    XLog.Info("Deleting: " + filename);
                    File.Delete(filename);
                    n++;
                }
            }
            if (n > 0) XLog.Info($"Deleted {n} screenshots in {stopwatch.ElapsedMilliseconds}ms");

            if (filenamesStartingWith == null) {
                // Extra step: delete any directories (e.g. screenshots/android)

                stopwatch.Restart();

                string[] directories = Directory.GetDirectories(GetScreenshotsPath());
                int t = 0;
                foreach (var d in directories) {
                    XLog.Info("Deleting folder: " + d);
                    // Subfolders are deleted recursively, including any files in them that are not
                    // .png.
                    Directory.Delete(d, true);
                    t++;
                }
                if (t > 0) XLog.Info($"Deleted {t} screenshot folders in {stopwatch.ElapsedMilliseconds}ms");
            }
        }


        public static void GlobalSaveScreenshot(string basename, bool usePlatformAppScreenshot = false) {
            if (DisableScreenshots) return;
            // The whole capture happens on the UI thread; failures are only logged, never counted
            // as test results.
            XObject.RunOnUIThreadAndWait(() => {
                try {
                    XLog.Info("Taking screenshot");
                    XBitmap? bmp;
                    if (usePlatformAppScreenshot) {
                        bmp = XPlatform.AppScreenshot();
                    }
                    else {
                        bmp = XPlatform.Application.AppView.ToBitmap();
                    }
                    if (!XLog.AssertNotNull(bmp, "bmp", "GlobalSaveScreenshot")) return;

                    var filename = System.IO.Path.Combine(GetScreenshotsPath(), basename + ".png");
                    if (File.Exists(filename)) File.Delete(filename);
                    XLog.Info($"Saving {(usePlatformAppScreenshot ? "app" : "view")} screenshot {bmp.Width}x{bmp.Height} to {filename}");
                    bmp.Save(filename);
                    bmp.Dispose();
                }
                catch (Exception ex) {
                    XLog.Error(ex);
                }
            });
        }

        /// <summary>
        /// Save a screenshot of the app view asynchronously, with the given base name plus ".png".
        /// </summary>
        public static async Task GlobalSaveScreenshotAsync(string basename) {
            if (DisableScreenshots) return;
            try {
                XLog.Info("Taking screenshot");
                // The bitmap is awaited rather than blocked on, so this can be called from the UI
                // thread.
                var bmp = await XPlatform.Application.AppView.ToBitmapAsync();
                if (!XLog.AssertNotNull(bmp, "bmp", "GlobalSaveScreenshotAsync")) return;

                var filename = System.IO.Path.Combine(GetScreenshotsPath(), basename + ".png");
                if (File.Exists(filename)) File.Delete(filename);
                XLog.Info($"Saving view screenshot {bmp.Width}x{bmp.Height} to {filename}");
                bmp.Save(filename);
                bmp.Dispose();
            }
            catch (Exception ex) {
                XLog.Error(ex);
            }
        }

        /// <summary>
        /// Get the public app storage screenshots path for app.
        /// If ScreenshotsSubDir is not null, it will be added to the path.
        /// Creates the dir if Directory.Exists is false.
        /// </summary>
        public static string GetScreenshotsPath() {
            string path = System.IO.Path.Combine(XPlatform.FileSystem.PublicAppStoragePath, "Screenshots");
            // A blank ScreenshotsSubDir is treated the same as null.
            if (!string.IsNullOrWhiteSpace(ScreenshotsSubDir))
                path = System.IO.Path.Combine(path, ScreenshotsSubDir);
            // Each call creates the folder if needed, so callers never see a missing directory.
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            return path;
        }
    }
}
