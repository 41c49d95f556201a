/*
 * Keeps a blinds display view shown on an external cast screen, provided the platform supplies an
 * ICastScreen service. Property bindings re-run UpdateCastingOfBlindsDisplay whenever
 * EnableCastBlindsDisplay, IsConnected or the subscription level changes; that method creates the
 * display view lazily and either hands it to the cast screen or clears it. UpdateConnectionStatus
 * derives IsConnected and ConnectionStatus from the cast screen's display names, and runs again
 * when that collection changes or the device resumes. The enable flag and the shrink size are
 * loaded from app settings and saved back to them under a prefix supplied by the caller.
 */
using System;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.BlindsDisplay;
using XLib;
using XLib.Services;
using XLib.Services.Casting;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.Casting
{
   public partial class CastBlindsDisplay : XObject
   {
      private readonly XPagesViewModel _controlsViewModel;
      private readonly string _saveRestoreSettingsBaseName;
      private XBlindsDisplayView _blindsDisplayView = null;
      private readonly ICastScreen _castScreen;

      /// <summary>
      /// Inits a new instance.
      /// </summary>
      /// <param name="controlsViewModel">The view model for display controls embedded in the blinds display view.</param>
      /// <param name="saveRestoreSettingsBaseName">A user setting name prefix for saving and restoring settings. If null, no saving or restoring is done.</param>
      public CastBlindsDisplay( XPagesViewModel controlsViewModel, string saveRestoreSettingsBaseName )
      {
         _controlsViewModel = controlsViewModel;
         _saveRestoreSettingsBaseName = saveRestoreSettingsBaseName;

         // If the lookup yields null, none of the bindings, handlers or settings below are set up,
         // and the object only reports its status.
         _castScreen = XServices.Get<ICastScreen>();
         if( _castScreen != null )
         {
            _castScreen.DisplayNames.CollectionChanged += ( s, e ) => UpdateConnectionStatus();

            BindAndRunNow( nameof(EnableCastBlindsDisplay), UpdateCastingOfBlindsDisplay );
            BindAndRunNow( nameof(IsConnected), UpdateCastingOfBlindsDisplay );
            BindAndRunNow( nameof(ShrinkDisplaySize), UpdateBlindsDisplayView );

            // Loading happens before SaveCastOptions is bound, so assigning the loaded values does
            // not immediately write them back. The assignments can still trigger the casting and
            // padding updates bound just above.
            LoadCastOptions();
            Bind( nameof(EnableCastBlindsDisplay), SaveCastOptions );
            Bind( nameof(ShrinkDisplaySize), SaveCastOptions );

            XPlatform.DeviceResume += UpdateConnectionStatus;
            AppConfig.SubscriptionLevel.Changed += UpdateCastingOfBlindsDisplay;
         }

         // Runs in every case, so without a cast service ConnectionStatus reads "Not Supported"
         // and IsConnected stays false.
         UpdateConnectionStatus();
      }

      public bool CastingAvailable => _castScreen != null;

      public bool EnableCastBlindsDisplay
      {
         get => Get( false );
         set => Set( value );
      }

      public bool IsConnected 
      {
         get => Get( false );
         private set => Set( value );
      }

      public string ConnectionStatus
      {
         get => GetString();
         private set => Set( value );
      }

      public int ShrinkDisplaySize
      {
         get => Get( 0 );
         set => Set( value );
      }

      public async Task Reconnect()
      {
         if( !XLog.AssertNotNull( _castScreen, nameof(_castScreen), "Reconnect" ) ) return;

         await RunOnUIThreadAsync( async () =>
         {
            // Clearing CastView and then assigning the saved view again re-assigns the same view
            // to the cast screen. The caller's await also covers the 500 ms delay that follows.
            var saveView = _castScreen.CastView;
            _castScreen.CastView = null;
            _castScreen.CastView = saveView;

            await Task.Delay( 500 );
         } );
      }

      public void Disconnect()
      {
         try
         {
            // Dropping the cached view means the next successful UpdateCastingOfBlindsDisplay
            // builds a new XBlindsDisplayView. Any exception from clearing the cast view is
            // logged, not rethrown.
            _blindsDisplayView = null;
            if( _castScreen != null ) _castScreen.CastView = null;
         }
         catch( Exception ex )
         {
            XLog.Error( ex );
         }
      }

      private void LoadCastOptions()
      {
         // A null prefix turns persistence off. Each key is the prefix followed by the property
         // name; for example, the prefix "Cast" gives the key "CastShrinkDisplaySize".
         if( _saveRestoreSettingsBaseName == null ) return;

         var settings = XPlatform.AppSettings(true);
         EnableCastBlindsDisplay = settings.GetBoolean( _saveRestoreSettingsBaseName + nameof( EnableCastBlindsDisplay ), false );
         ShrinkDisplaySize = settings.GetInt( _saveRestoreSettingsBaseName + nameof( ShrinkDisplaySize ), 0 );
      }

      private void SaveCastOptions()
      {
         if( _saveRestoreSettingsBaseName == null ) return;

         var settings = XPlatform.AppSettings(true);
         settings.SetBoolean( _saveRestoreSettingsBaseName + nameof( EnableCastBlindsDisplay ), EnableCastBlindsDisplay );
         settings.SetInt( _saveRestoreSettingsBaseName + nameof( ShrinkDisplaySize ), ShrinkDisplaySize );
      }

      private void UpdateConnectionStatus()
      {
         bool isConnected = false;

         // The finally block sets IsConnected on every path, including the early returns. It is
         // therefore true only when at least one display name exists, and the status text names
         // only the first display.
         try{
            if( _castScreen == null )
            {
               ConnectionStatus = "Not Supported";
               return;
            }

            if( _castScreen.DisplayNames.Count == 0 )
            {
               ConnectionStatus = "Not connected to remote display";
               return;
            }

            isConnected = true;
            ConnectionStatus = "Connected to " + _castScreen.DisplayNames[0];
         }
         finally
         {
            IsConnected = isConnected;
         }
      }

      private void UpdateCastingOfBlindsDisplay()
      {
         if( !XLog.AssertNotNull( _castScreen, nameof(_castScreen), "UpdateCastingOfBlindsDisplay" ) ) return;

         // All three conditions must hold for casting. Otherwise the cached view is discarded and
         // the cast screen is cleared, so enabling casting again creates a fresh view.
         if( !IsConnected || !EnableCastBlindsDisplay || !AppConfig.UserHasFeatureCastBlindsDisplay )
         {
            _blindsDisplayView = null;
            _castScreen.CastView = null;
            return;
         }

         // The view is built once and then reused while casting stays active. It gets the current
         // padding straight away because the ShrinkDisplaySize binding only acts on a view that
         // already exists.
         if( _blindsDisplayView == null )
         {
            _blindsDisplayView = new XBlindsDisplayView( _controlsViewModel );
            UpdateBlindsDisplayView();
         }

         _castScreen.CastView = _blindsDisplayView;
      }

      private void UpdateBlindsDisplayView()
      {
         if( _blindsDisplayView == null ) return;
         // Each ShrinkDisplaySize step adds 10 units of padding on every side; for example, a
         // value of 3 gives padding of 30, and 0 gives none.
         XLog.AssertOnUIThread( nameof(UpdateBlindsDisplayView) );

         // The size of the top, left, bottom and right margin (padding) is applied to the blinds display view
         _blindsDisplayView.PaddingAll = ShrinkDisplaySize*10;
      }
   }
}
