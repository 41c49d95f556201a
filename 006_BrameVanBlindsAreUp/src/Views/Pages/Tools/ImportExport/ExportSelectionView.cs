/*
 * Builds a vertical list of checkboxes, each tied to one selection flag of a
 * SettingsSelectionExport model, grouped under tournament, display and alarm headings. The vibrate
 * options appear only when the platform supports vibration. The early-warning checkboxes are kept
 * in fields so their enabled state can follow the user's early-warning feature entitlement. That
 * state is set once during construction and again whenever the subscription level changes.
 */
using BrameVan.BlindsAreUp.Models.SaveLoad;
using XLib;
using XLib.Services;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.ImportExport
{
   public class ExportSelectionView : XLinearLayoutView
   {
      /// <summary>
      /// Checkbox state is linked to this model through the property names passed to
      /// Theme2.Checkbox, so this view stores no selection values of its own.
      /// </summary>
      private SettingsSelectionExport _exportSelectionModel;
      private XView _chkEarlyWarningSound;
      /// <summary>
      /// This field stays null on devices without vibrate support, which is why
      /// UpdateEarlyWarningOptions checks it before use.
      /// </summary>
      private XView _chkEarlyWarningVibrate;
      private XView _chkEarlyWarningSpeech;

      public ExportSelectionView( SettingsSelectionExport exportSelectionModel )
      {
         WidthFillParent = true;

         _exportSelectionModel = exportSelectionModel;

         XCheckboxView chkTournamentInfo = Theme2.Checkbox( "Tournament Info", _exportSelectionModel, nameof( _exportSelectionModel.TournamentInfoSelected ) );
         XCheckboxView chkChipStacks = Theme2.Checkbox( "Chip Stacks", _exportSelectionModel, nameof( _exportSelectionModel.ChipStacksSelected ) );
         XCheckboxView chkChips = Theme2.Checkbox( "Chip Set", _exportSelectionModel, nameof( _exportSelectionModel.ChipListSelected ) );
         XCheckboxView chkSchedule = Theme2.Checkbox( "Blinds Schedule", _exportSelectionModel, nameof( _exportSelectionModel.BlindsScheduleSelected ) );
         XCheckboxView chkMoneyAndPrizes = Theme2.Checkbox( "Money and Prizes", _exportSelectionModel, nameof( _exportSelectionModel.MoneyAndPrizesSelected ) );
         XCheckboxView chkSeating = Theme2.Checkbox( "Seating", _exportSelectionModel, nameof( _exportSelectionModel.SeatingSelected ) );

         Add( Theme2.HeadingDivider( "Tournament Settings" ) );
         Add( chkTournamentInfo );
         Add( chkChipStacks );
         Add( chkChips );
         Add( chkSchedule );
         Add( chkMoneyAndPrizes );
         Add( chkSeating );

         Add( Theme2.HeadingDivider( "Display Settings" ) );
         Add( Theme2.Checkbox( "Timer", _exportSelectionModel, nameof( _exportSelectionModel.MainDisplaySelected ) ) );
         Add( Theme2.Checkbox( "Sidebars", _exportSelectionModel, nameof( _exportSelectionModel.SidebarsSelected ) ) );
         Add( Theme2.Checkbox( XLang.COLORS, _exportSelectionModel, nameof( _exportSelectionModel.ColoursSelected ) ) );
         Add( Theme2.Checkbox( "Background Image", _exportSelectionModel, nameof( _exportSelectionModel.BackgroundImageSelected ) ) );

         Add( Theme2.HeadingDivider( "Alarm Settings" ) );
         Add( Theme2.Checkbox( "End-of-Level Sound", _exportSelectionModel, nameof( _exportSelectionModel.EndOfLevelSoundSelected ) ) );
         // Both vibrate checkboxes depend on SupportsVibrate, so on other devices the alarm group
         // lists only the sound, speech and call-the-clock options.
         if( XPlatform.Native.SupportsVibrate )
            Add( Theme2.Checkbox( "End-of-Level Vibrate", _exportSelectionModel, nameof( _exportSelectionModel.EndOfLevelVibrateSelected ) ) );
         Add( Theme2.Checkbox( "End-of-Level Speech", _exportSelectionModel, nameof( _exportSelectionModel.EndOfLevelSpeechSelected ) ) );
         // Add returns the view it added; keeping that reference lets the Enabled state of the
         // checkbox be changed later.
         _chkEarlyWarningSound = Add( Theme2.Checkbox( "Early Warning Sound", _exportSelectionModel, nameof( _exportSelectionModel.EarlyWarningSoundSelected ) ) );
         if( XPlatform.Native.SupportsVibrate )
            _chkEarlyWarningVibrate = Add( Theme2.Checkbox( "Early Warning Vibrate", _exportSelectionModel, nameof( _exportSelectionModel.EarlyWarningVibrateSelected ) ) );
         _chkEarlyWarningSpeech = Add( Theme2.Checkbox( "Early Warning Speech", _exportSelectionModel, nameof( _exportSelectionModel.EarlyWarningSpeechSelected ) ) );
         Add( Theme2.Checkbox( "Call The Clock", _exportSelectionModel, nameof( _exportSelectionModel.CallTheClockSelected ) ) );

         // The initial call applies the current subscription, and the handler keeps the checkboxes
         // in step with any later change.
         AppConfig.SubscriptionLevel.Changed += UpdateEarlyWarningOptions;
         UpdateEarlyWarningOptions();
      }

      private void UpdateEarlyWarningOptions()
      {
         // Only the enabled state of the checkboxes changes here; the model's selection flags are
         // left untouched, so a flag that was already set keeps its value.
         _chkEarlyWarningSound.Enabled = AppConfig.UserHasFeatureEarlyWarningAlarm;
         if( _chkEarlyWarningVibrate != null ) _chkEarlyWarningVibrate.Enabled = AppConfig.UserHasFeatureEarlyWarningAlarm;
         _chkEarlyWarningSpeech.Enabled = AppConfig.UserHasFeatureEarlyWarningAlarm;
      }
   }
}
