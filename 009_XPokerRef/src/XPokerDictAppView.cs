namespace XPokerRef
{
    using XLib;
    using XLib.Extras.Ads;

    /// <summary>
    /// The main port of entry.
    /// A porting layer's implementation instantiates an instance of this class and
    /// that is the UI shown to the user. It holds the main view and the ads.
    /// </summary>
    public class XPokerDictAppView : XAdsAppView
    {
        private XPokerDictMainView _mainView;

        /// <summary>
        /// Initializes a new instance of the <see cref="XPokerDictAppView"/> class.
        /// </summary>
        public XPokerDictAppView()
            : base("PokerDictAppView")
        {
            _mainView = new XPokerDictMainView();
            // MainView must be this instance so NavigateBack and the application's
            // PokerDictMainView reach the same view.
            MainView = _mainView;

            // Set this app's own banner Ad unit id and the test devices, with ads at the bottom.
            if (AdsView != null)
            {
                AdsView.AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
                AdsView.TestDeviceIds = Gartario.AndroidDevices.DeviceIds;
                AdsAtTop = false;
            }

            // Ads are shown only when the base class reports they can be; the screenshot run
            // restores this same condition when it finishes.
            ShowAds = CanShowAds;
        }

        /// <summary>
        /// Provides support for platform menu or back buttons to navigate up or perform
        /// other navigation.
        /// </summary>
        /// <returns>True if the 'back' was handled, false otherwise indicating the application
        /// should exit.</returns>
        public bool NavigateBack()
        {
            // The main view holds the press-again-to-exit state, so the whole decision is passed
            // to it.
            return _mainView.NavigateBack();
        }
    }
}
