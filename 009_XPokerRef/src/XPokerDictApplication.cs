namespace XPokerRef
{
    using XLib;

    /// <summary>
    /// The application entry point for XPokerDict.
    /// </summary>
    public class XPokerDictApplication : XLib.XApplication
    {
        private XPokerDictAppView _pokerDictAppView;

        /// <summary>
        /// Initializes a new instance of the <see cref="XPokerDictApplication"/> class.
        /// </summary>
        public XPokerDictApplication()
            : base("PokerDictionary", "Poker Dictionary", null)
        {
            _pokerDictAppView = new XPokerDictAppView();

            // The base class displays AppView; the typed field gives direct access to this app's
            // own view without casting.
            AppView = _pokerDictAppView; // add simple application container
        }

        /// <summary>
        /// Provides convenient access to the application's main 'port of entry' AppView.
        /// </summary>
        public XPokerDictAppView PokerDictAppView
        {
            get { return _pokerDictAppView; }
        }

        /// <summary>
        /// Convenient access to the main view of the main AppView. This is the main view of
        /// this application.
        /// </summary>
        public XPokerDictMainView PokerDictMainView
        {
            // The 'as' cast gives null if MainView is not an XPokerDictMainView, rather than
            // throwing.
            get { return _pokerDictAppView.MainView as XPokerDictMainView; }
        }

        /// <summary>
        /// Application started (created first time).
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Back button pressed.
        /// </summary>
        /// <returns>True if the back press was handled.</returns>
        public override bool OnNavigateBack()
        {
            // Returning false lets the platform close the app; whether to stay open is decided in
            // the main view.
            return _pokerDictAppView.NavigateBack();
        }
    }
}
