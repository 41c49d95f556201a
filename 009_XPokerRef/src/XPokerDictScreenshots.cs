namespace XPokerRef
{
    using XLib;
    using XLib.Tests;
    using XLib.Views;
    using XPokerRef.Models;

    /// <summary>
    /// Generate screenshots for this app. We do this through the UI tests framework, which
    /// provides a general test harness for navigating the app and taking screenshots.
    ///
    /// Use [XTestMethod] attribute to mark test method. No need for specific naming convention
    /// as for MSTest or unittest.
    /// </summary>
    public class XPokerDictScreenshots : XUITestsBase
    {
        /// <summary>
        /// Deletes all screenshot files intended to be representative of appearance in App stores.
        /// </summary>
        public static void DeleteAllScreenshots()
        {
            XPokerDictScreenshots screenshots = new XPokerDictScreenshots();
            screenshots.DeleteScreenshots();
        }

        /// <summary>
        /// Generate all screenshots relevant for this app.
        /// No user input required.
        /// </summary>
        public static void DoScreenshots()
        {
            XPokerDictScreenshots screenshots = new XPokerDictScreenshots();
            screenshots.Run(null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XPokerDictScreenshots"/> class.
        /// </summary>
        public XPokerDictScreenshots()
        {
            UITestMode = true;
            // Pause() waits this long, 2000 ms (2 s), between steps so each view can render before
            // and after a capture.
            DefaultPauseMilliseconds = 2000; // good for viewing each view at least
        }

        /// <summary>
        /// Casts XPlatform.Application as this app's XApplication instance.
        /// </summary>
        public XPokerDictApplication PokerDictApplication
        {
            get { return (XPokerDictApplication)XPlatform.Application; }
        }

        public XDictionaryModel DictionaryModel
        {
            get { return PokerDictMainView.DictionaryModel; }
        }

        /// <summary>
        /// Returns the main AppView of the application.
        /// </summary>
        public XPokerDictAppView PokerDictAppView
        {
            get { return PokerDictApplication.PokerDictAppView; }
        }

        /// <summary>
        /// Returns the main MainView of the application.
        /// </summary>
        public XPokerDictMainView PokerDictMainView
        {
            get { return PokerDictApplication.PokerDictMainView; }
        }

        #region Sub-Tests

        /// <summary>
        /// Initial screen.
        /// </summary>
        public XDictionaryView DictionaryView
        {
            get { return PokerDictMainView.DictionaryView; }
        }

        #endregion

        /// <summary>
        /// The harness finds the test by this attribute, so the method name follows no convention.
        /// </summary>
        [XTestMethod]
        [Preserve]
        public void Screenshots()
        {
            // Horizontal takes three anchor shots in the current category. Vertical clears old
            // files first and then takes eight category shots.
            if (XPlatform.NativeViews.DeviceOrientation == XOrientation.Horizontal)
                ScreenshotsHorizontal();
            else ScreenshotsVertical();
        }

        /// <summary>
        /// Override to take additional actions at the start of the test session. Be sure to
        /// call base when overriding.
        /// </summary>
        protected override void OnTestsStarted()
        {
            base.OnTestsStarted();

            // For screenshots hide menu & ads to have cleaner pictures on store listings
            XObject.PostToUIThread(() =>
            {
                XPlatform.Application.ShowMenu = false;
                PokerDictAppView.ShowAds = false;
            });
        }

        /// <summary>
        /// Override to take additional actions at the end of the test session. Be sure to
        /// call base when overriding.
        /// </summary>
        protected override void OnTestsFinished()
        {
            base.OnTestsFinished();

            XObject.PostToUIThread(() =>
            {
                XPlatform.Application.ShowMenu = true;
                // Ads are restored only if the app view can show them, matching its constructor,
                // rather than being forced on.
                PokerDictAppView.ShowAds = PokerDictAppView.CanShowAds;
            });
        }

        /// <summary>
        /// Generates screenshots for when app is wider than taller.
        /// </summary>
        protected void ScreenshotsHorizontal()
        {
            XLog.AssertNotOnUIThread("ScreenshotsHorizontal");

            // Clearing the history gives each run the same starting state.
            DictionaryModel.ResetNavHistory();

            Pause();

            TakeScreenshot("pokerdict_1c_n", "N");
            TakeScreenshot("pokerdict_2b_o", "O");
            TakeScreenshot("pokerdict_3b_u", "U");
        }

        /// <summary>
        /// Generates screenshots for when app is taller than wider.
        /// </summary>
        protected void ScreenshotsVertical()
        {
            XLog.AssertNotOnUIThread("ScreenshotsVertical");

            // Only the vertical run deletes earlier files, so horizontal shots are added next to
            // any that already exist.
            DeleteScreenshots();

            DictionaryModel.ResetNavHistory();

            Pause();

            TakeScreenshot("pokerdict_1a_all");
            TakeScreenshot("pokerdict_1b_def", DictionaryCategory.Definition, "R");
            TakeScreenshot("pokerdict_1c_abb", DictionaryCategory.Abbreviation, "I");
            TakeScreenshot("pokerdict_1d_nic", DictionaryCategory.Nicknames, "B");
            TakeScreenshot("pokerdict_1e_han", DictionaryCategory.PokerHands);
            TakeScreenshot("pokerdict_1f_quo", DictionaryCategory.Quotes, "B");
            TakeScreenshot("pokerdict_2a_all", DictionaryCategory.All, "B");
            TakeScreenshot("pokerdict_3a_all", DictionaryCategory.All, "H");
        }

        /// <summary>
        /// The current category is kept; only the anchor position changes.
        /// </summary>
        private void TakeScreenshot(string name, string? anchor = null)
        {
            TakeScreenshot(name, DictionaryModel.SelectedCategory, anchor);
        }


        private void TakeScreenshot(string name, DictionaryCategory category, string? anchor = null)
        {
            // set state
            XObject.PostToUIThread(() =>
            {
                // Navigation is posted to the UI thread. The first Pause lets it render before the
                // capture, and the second lets the save finish before the next step.
                DictionaryModel.UserRequestsNavigateTo(category, anchor);
            });

            // wait for state to propagate
            Pause();

            // save
            SaveDeviceScreenshot(name);

            // wait for finish
            Pause();
        }

        protected void SaveDeviceScreenshot(string basename)
        {
            // Store images are saved at the device's exact resolution.
            SaveScreenshot(basename, usePlatformAppScreenshot: true);
        }
    }
}
