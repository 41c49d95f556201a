namespace XPokerRef
{
    using System.Drawing;
    using XLib;
    using XLib.Views;
    using XPokerRef.Models;
    using XPokerRef.Views;

    /// <summary>
    /// The main view of the app, taking up the whole screen.
    /// </summary>
    public class XPokerDictMainView : XTableLayoutView
    {
        private XDictionaryModel _dictionaryModel;
        private XDictionaryView _dictionaryView;

        /// <summary>
        /// Set by the first back press at the root and cleared by any successful back navigation.
        /// Exiting therefore takes two back presses in a row at the root.
        /// </summary>
        private bool _nextBackPressWillExit;

        /// <summary>
        /// Initializes a new instance of the <see cref="XPokerDictMainView"/> class.
        /// </summary>
        public XPokerDictMainView() : base("PokerDictMainView")
        {
            BackColor = Color.DimGray;
            FillParent = true;

            _dictionaryModel = new XDictionaryModel();
            _dictionaryView = new XDictionaryView(_dictionaryModel);
            _dictionaryView.FillParent = true;

            // The dictionary view is the only cell, at row 0, column 0.
            SetCellView(0, 0, _dictionaryView);

            _dictionaryView.Focus();
        }

        /// <summary>
        /// Saves the instance state.
        /// </summary>
        /// <param name="settings">Where to write to.</param>
        /// <param name="prefix">Prefix path.</param>
        public override void SaveInstanceState(ISettings settings, string prefix)
        {
            base.SaveInstanceState(settings, prefix);
            // The model's state goes under its own "Dictionary" sub-key, so it cannot clash with
            // keys the base view writes under the same prefix.
            _dictionaryModel.SaveInstanceState(settings, XObject.KeyPath(prefix, "Dictionary"));
        }

        /// <summary>
        /// Restores the instance state.
        /// </summary>
        /// <param name="settings">Where to read from.</param>
        /// <param name="prefix">Prefix path.</param>
        public override void RestoreInstanceState(ISettings settings, string prefix)
        {
            base.RestoreInstanceState(settings, prefix);
            _dictionaryModel.RestoreInstanceState(settings, XObject.KeyPath(prefix, "Dictionary"));
        }

        /// <summary>
        /// Dictionary model instance.
        /// </summary>
        public XDictionaryModel DictionaryModel
        {
            get => _dictionaryModel;
        }

        /// <summary>
        /// Dictionary view instance.
        /// </summary>
        public XDictionaryView DictionaryView
        {
            get => _dictionaryView;
        }

        /// <summary>
        /// Navigates back if possible and returns true if the page was navigated back,
        /// otherwise if not possible, shows a toast message the first time the user
        /// presses back at the app's root view ('Press again to exit') to prevent
        /// accidental closing of the app and then lets the app exit if the user
        /// presses back a second time.
        /// </summary>
        /// <returns>Returns true to stay open, or false if the app should exit.</returns>
        public bool NavigateBack()
        {
            if (_dictionaryModel.CanNavigateBack)
            {
                _dictionaryModel.UserNavigatesBack();
                // Re-arm the prompt, so a later back press at the root warns again instead of
                // exiting at once.
                _nextBackPressWillExit = false;
                return true;
            }

            if (!_nextBackPressWillExit)
            {
                XLib.XPlatform.NotificationMessage("Press again to exit");
                _nextBackPressWillExit = true;

                // True keeps the app open. Only a second press in a row at the root returns false.
                return true;
            }

            return false;
        }
    }
}
