/*
 * Casts a blinds display view to a remote screen, but only when the platform supplies a cast
 * screen service. The constructor wires the screen's display-name list and the device resume event
 * to UpdateConnectionStatus, which sets IsConnected. Changes to IsConnected,
 * EnableCastBlindsDisplay or the subscription level run UpdateCastingOfBlindsDisplay, which
 * decides whether an XBlindsDisplayView is created and assigned to the screen. ShrinkDisplaySize
 * sets padding on that view. The two user options are loaded and saved under a settings key prefix
 * when one is given.
 */
using System.Threading.Tasks;
using XLib;
using XLib.Extras.Casting;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.BlindsDisplay;
using BrameVan.BlindsAreUp.Views.Pages.Tools.PokerStrategy;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.Casting
{
    public partial class CastBlindsDisplay : XObject
    {
        public CastBlindsDisplay(XPagesViewModel controlsViewModel, string saveRestoreSettingsBaseName = null)
        {
            _controlsViewModel = controlsViewModel;
            _blindsDisplayViewModel = controlsViewModel.BlindsDisplayViewModel;
            _saveRestoreSettingsBaseName = saveRestoreSettingsBaseName;
            // _castScreen may be null here. Every later path either checks it or asserts on it
            // before use.
            _castScreen = XPlatformServices.Get<ICastScreen>(false);

            if (_castScreen != null)
            {
                _castScreen.DisplayNames.CollectionChanged += (s, e) =>
                {
                    // Update ConnectionStatus text
                    UpdateConnectionStatus();
                };

                Bind(nameof(EnableCastBlindsDisplay), UpdateCastingOfBlindsDisplay);
                Bind(nameof(IsConnected), UpdateCastingOfBlindsDisplay);
                Bind(nameof(ShrinkDisplaySize), UpdateBlindsDisplayView);

                // The save bindings are registered only after loading, so the load does not
                // trigger a save through them.
                LoadCastOptions();
                Bind(nameof(EnableCastBlindsDisplay), SaveCastOptions);
                Bind(nameof(ShrinkDisplaySize), SaveCastOptions);

                XPlatform.DeviceResume += UpdateConnectionStatus;
                AppConfig.SubscriptionLevel.Changed += UpdateCastingOfBlindsDisplay;
            }

            // This runs even without a cast screen, so the status reads "Not Supported" and
            // IsConnected is false.
            UpdateConnectionStatus();
        }

        public bool EnableCastBlindsDisplay { get { return Get(false); } set { Set(value); } }
        public bool IsConnected { get { return Get(false); } private set { Set(value); } }
        public string ConnectionStatus { get { return GetString(); } private set { Set(value); } }
        public int ShrinkDisplaySize { get { return Get(0); } set { Set(value); } }

        public async Task Reconnect()
        {
            // The assert logs and returns when no cast screen exists, so Reconnect then does
            // nothing.
            if (!XLog.AssertNotNull(_castScreen, nameof(_castScreen))) return;

            await RunOnUIThreadAsync(async () =>
            {
                var currentView = _castScreen.CastView;
                _castScreen.CastView = null;  // must stop casting before reconnect
                _castScreen.CastView = currentView;

                await Task.Delay(500);        // let casting start before continuing
            });
        }

        public void Disconnect()
        {
            try
            {
                // Dropping the cached view means the next enable builds a fresh XBlindsDisplayView
                // rather than reusing this one. Any exception is logged rather than thrown.
                _blindsDisplayView = null;

                if (_castScreen != null)
                    _castScreen.CastView = null;
            }
            catch (System.Exception ex)
            {
                XLog.Error(ex);
            }
        }

        private void LoadCastOptions()
        {
            // Without a key prefix the options keep their property defaults (false and 0). Keys
            // are prefix plus property name, for example prefix "Main" gives
            // "MainShrinkDisplaySize".
            if (_saveRestoreSettingsBaseName == null) return;

            var settings = XPlatform.AppSettings();
            EnableCastBlindsDisplay = settings.GetBoolean(_saveRestoreSettingsBaseName + nameof(EnableCastBlindsDisplay), false);
            ShrinkDisplaySize = settings.GetInt(_saveRestoreSettingsBaseName + nameof(ShrinkDisplaySize), 0);
        }

        private void SaveCastOptions()
        {
            if (_saveRestoreSettingsBaseName == null) return;

            var settings = XPlatform.AppSettings();
            settings.SetBoolean(_saveRestoreSettingsBaseName + nameof(EnableCastBlindsDisplay), EnableCastBlindsDisplay);
            settings.SetInt(_saveRestoreSettingsBaseName + nameof(ShrinkDisplaySize), ShrinkDisplaySize);
        }

        private void UpdateConnectionStatus()
        {
            // The finally block writes IsConnected on every exit, including both early returns.
            // Through the IsConnected binding, this can start or stop casting.
            bool isConnected = false;

            try
            {
                if (_castScreen == null)
                {
                    ConnectionStatus = "Not Supported";
                    return;
                }

                if (_castScreen.DisplayNames.Count == 0)
                {
                    ConnectionStatus = "Not connected to remote display";
                    return;
                }

                isConnected = true;
                // Only the first display name is reported, even when several displays are listed.
                ConnectionStatus = "Connected to " + _castScreen.DisplayNames[0];
            }
            finally
            {
                IsConnected = isConnected;
            }
        }

        private void UpdateCastingOfBlindsDisplay()
        {
            if (!XLog.AssertNotNull(_castScreen, nameof(_castScreen))) return;

            // All three conditions must hold. If any fails, the view is released and casting
            // stops.
            if (!IsConnected || !EnableCastBlindsDisplay || !AppConfig.UserHasFeatureCastBlindsDisplay)
            {
                _blindsDisplayView = null;
                _castScreen.CastView = null;
                return;
            }

            // The view is created lazily and then reused, so toggling options while connected does
            // not rebuild it.
            if (_blindsDisplayView == null)
            {
                _blindsDisplayView = new XBlindsDisplayView(_blindsDisplayViewModel, _controlsViewModel);
                // The new view gets the current padding here, because the ShrinkDisplaySize
                // binding only runs on later changes.
                UpdateBlindsDisplayView();
            }

            _castScreen.CastView = _blindsDisplayView;
        }

        private void UpdateBlindsDisplayView()
        {
            if (_blindsDisplayView == null) return;

            XLog.AssertOnUIThread();
            // Each shrink step adds 10 units of padding on all sides, for example
            // ShrinkDisplaySize 3 gives PaddingAll 30.
            _blindsDisplayView.PaddingAll = (int)(ShrinkDisplaySize * 10);
        }
    }
}
