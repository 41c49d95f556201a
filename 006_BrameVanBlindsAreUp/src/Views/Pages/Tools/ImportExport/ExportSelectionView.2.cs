/*
 * Builds a vertical list of checkboxes for choosing what an export includes. They are grouped
 * under tournament, display and alarm headings, and each is bound to a boolean property on the
 * export selection model. Vibrate options appear only on devices that support vibration. The
 * early-warning checkboxes are kept in fields so their Enabled state can follow the early-warning
 * alarm feature, re-checked on every subscription-level change.
 */
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Models.SaveLoad;
using BrameVan.BlindsAreUp.Models;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.ImportExport
{
    public partial class ExportSelectionView : XLinearLayoutView
    {
        public ExportSelectionView(SettingsSelectionExport exportSelectionModel)
        {
            WidthFillParent = true;
            _exportSelectionModel = exportSelectionModel;

            // These five checkboxes are created first and added after the heading, so they appear
            // in this order under "Tournament Settings".
            var chkTournamentInfo = Theme2.Checkbox("Tournament Info", _exportSelectionModel, nameof(_exportSelectionModel.TournamentInfoSelected));
            var chkChipStacks = Theme2.Checkbox("Chip Stacks", _exportSelectionModel, nameof(_exportSelectionModel.ChipStacksSelected));
            var chkChipList = Theme2.Checkbox("Chip Set", _exportSelectionModel, nameof(_exportSelectionModel.ChipListSelected));
            var chkBlindsSchedule = Theme2.Checkbox("Blinds Schedule", _exportSelectionModel, nameof(_exportSelectionModel.BlindsScheduleSelected));
            var chkMoneyAndPrizes = Theme2.Checkbox("Money and Prizes", _exportSelectionModel, nameof(_exportSelectionModel.MoneyAndPrizesSelected));

            Add(Theme2.HeadingDivider("Tournament Settings"));
            Add(chkTournamentInfo);
            Add(chkChipStacks);
            Add(chkChipList);
            Add(chkBlindsSchedule);
            Add(chkMoneyAndPrizes);

            Add(Theme2.HeadingDivider("Display Settings"));
            Add(Theme2.Checkbox("Main Display", _exportSelectionModel, nameof(_exportSelectionModel.MainDisplaySelected)));
            Add(Theme2.Checkbox("Sidebars", _exportSelectionModel, nameof(_exportSelectionModel.SidebarsSelected)));
            Add(Theme2.Checkbox(XLang.COLORS, _exportSelectionModel, nameof(_exportSelectionModel.ColoursSelected)));
            Add(Theme2.Checkbox("Background Image", _exportSelectionModel, nameof(_exportSelectionModel.BackgroundImageSelected)));

            Add(Theme2.HeadingDivider("Alarm Settings"));
            Add(Theme2.Checkbox("End-of-Level Sound", _exportSelectionModel, nameof(_exportSelectionModel.EndOfLevelSoundSelected)));
            // On devices without vibration no checkbox is shown, so the model's vibrate flag
            // cannot be changed from this view.
            if( XPlatform.Native.SupportsVibrate )
                Add(Theme2.Checkbox("End-of-Level Vibrate", _exportSelectionModel, nameof(_exportSelectionModel.EndOfLevelVibrateSelected)));
            Add(Theme2.Checkbox("End-of-Level Speech", _exportSelectionModel, nameof(_exportSelectionModel.EndOfLevelSpeechSelected)));

            // Add returns the view it added, so the checkbox is kept for
            // UpdateEarlyWarningOptions.
            _chkEarlyWarningSound = Add(Theme2.Checkbox("Early Warning Sound", _exportSelectionModel, nameof(_exportSelectionModel.EarlyWarningSoundSelected)));
            if (XPlatform.Native.SupportsVibrate)
                _chkEarlyWarningVibrate = Add(Theme2.Checkbox("Early Warning Vibrate", _exportSelectionModel, nameof(_exportSelectionModel.EarlyWarningVibrateSelected)));
            _chkEarlyWarningSpeech = Add(Theme2.Checkbox("Early Warning Speech", _exportSelectionModel, nameof(_exportSelectionModel.EarlyWarningSpeechSelected)));

            Add(Theme2.Checkbox("Call The Clock", _exportSelectionModel, nameof(_exportSelectionModel.CallTheClockSelected)));

            // The handler is subscribed and then run once, so the initial Enabled state matches
            // the current subscription.
            AppConfig.SubscriptionLevel.Changed += UpdateEarlyWarningOptions;
            UpdateEarlyWarningOptions();
        }

        /// <summary>
        /// The early-warning checkboxes are disabled rather than hidden, and this method does not
        /// change their checked state.
        /// </summary>
        private void UpdateEarlyWarningOptions()
        {
            _chkEarlyWarningSound.Enabled = AppConfig.UserHasFeatureEarlyWarningAlarm;
            if( _chkEarlyWarningVibrate != null ) _chkEarlyWarningVibrate.Enabled = AppConfig.UserHasFeatureEarlyWarningAlarm;
            _chkEarlyWarningSpeech.Enabled = AppConfig.UserHasFeatureEarlyWarningAlarm;
        }
    }
}
