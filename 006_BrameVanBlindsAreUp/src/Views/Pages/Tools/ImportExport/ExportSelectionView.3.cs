/*
 * Builds a vertical list of checkboxes in three headed groups (tournament, display, alarm
 * settings). Each checkbox is two-way bound by property name to one boolean on the supplied
 * SettingsSelectionExport model, so the model holds the user's export choices. Vibrate options are
 * created and added only when the platform reports vibrate support. The three early-warning
 * checkboxes are kept in fields so that UpdateEarlyWarningOptions can enable or disable them from
 * the subscription level, both once at construction and each time that level changes.
 */
#region Using Directives

using BrameVan.BlindsAreUp.Models.SaveLoad;

using XLib;
using XLib.Views;

#endregion

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.ImportExport
{
  public partial class ExportSelectionView : XLinearLayoutView
  {
    /// <summary>
    /// Each Theme2.Checkbox call ties its checkbox to the model through the nameof string, so
    /// renaming a model property without updating it here would break only that binding. Each group
    /// is added in the order shown, directly under its heading divider.
    /// </summary>
    public ExportSelectionView(SettingsSelectionExport exportSelectionModel)
    {
      WidthFillParent = true;
      _exportSelectionModel = exportSelectionModel;

      XCheckboxView chkTournament = Theme2.Checkbox("Tournament Info", _exportSelectionModel, nameof(SettingsSelectionExport.TournamentInfoSelected));

      XCheckboxView chkChipStacks = Theme2.Checkbox("Chip Stacks", _exportSelectionModel, nameof(SettingsSelectionExport.ChipStacksSelected));

      XCheckboxView chkChipList = Theme2.Checkbox("Chip Set", _exportSelectionModel, nameof(SettingsSelectionExport.ChipListSelected));

      XCheckboxView chkBlindsSchedule = Theme2.Checkbox("Blinds Schedule", _exportSelectionModel, nameof(SettingsSelectionExport.BlindsScheduleSelected));

      XCheckboxView chkMoneyAndPrizes = Theme2.Checkbox("Money and Prizes", _exportSelectionModel, nameof(SettingsSelectionExport.MoneyAndPrizesSelected));

      Add(Theme2.HeadingDivider("Tournament Settings"));
      Add(chkTournament);
      Add(chkChipStacks);
      Add(chkChipList);
      Add(chkBlindsSchedule);
      Add(chkMoneyAndPrizes);

      XCheckboxView chkSidebar = Theme2.Checkbox("Sidebar", _exportSelectionModel, nameof(SettingsSelectionExport.SidebarSelected));

      XCheckboxView chkMainDisplay = Theme2.Checkbox("Main Display", _exportSelectionModel, nameof(SettingsSelectionExport.MainDisplaySelected));

      XCheckboxView chkColors = Theme2.Checkbox(XLang.COLORS, _exportSelectionModel, nameof(SettingsSelectionExport.ColoursSelected));

      XCheckboxView chkBackgroundImage = Theme2.Checkbox("Background Image", _exportSelectionModel, nameof(SettingsSelectionExport.BackgroundImageSelected));

      Add(Theme2.HeadingDivider("Display Settings"));
      Add(chkSidebar);
      Add(chkMainDisplay);
      Add(chkColors);
      Add(chkBackgroundImage);

      XCheckboxView chkAlarmEndLevelSound = Theme2.Checkbox("End-of-Level Sound", _exportSelectionModel, nameof(SettingsSelectionExport.EndOfLevelSoundSelected));

      // This local stays null on platforms without vibrate; it is added under the same
      // SupportsVibrate check, so Add never receives the null value.
      XCheckboxView chkAlarmEndLevelVibrate = null;
      if (XPlatform.Native.SupportsVibrate)
      {
        chkAlarmEndLevelVibrate = Theme2.Checkbox("End-of-Level Vibrate", _exportSelectionModel, nameof(SettingsSelectionExport.EndOfLevelVibrateSelected));
      }

      XCheckboxView chkAlarmEndLevelSpeech = Theme2.Checkbox("End-of-Level Speech", _exportSelectionModel, nameof(SettingsSelectionExport.EndOfLevelSpeechSelected));

      // Early-warning checkboxes are fields, not locals, because UpdateEarlyWarningOptions needs
      // them after construction.
      _chkEarlyWarningSound = Theme2.Checkbox("Early Warning Sound", _exportSelectionModel, nameof(SettingsSelectionExport.EarlyWarningSoundSelected));

      if (XPlatform.Native.SupportsVibrate)
      {
        _chkEarlyWarningVibrate = Theme2.Checkbox("Early Warning Vibrate", _exportSelectionModel, nameof(SettingsSelectionExport.EarlyWarningVibrateSelected));
      }

      _chkEarlyWarningSpeech = Theme2.Checkbox("Early Warning Speech", _exportSelectionModel, nameof(SettingsSelectionExport.EarlyWarningSpeechSelected));

      Add(Theme2.HeadingDivider("Alarm Settings"));
      Add(chkAlarmEndLevelSound);
      if (XPlatform.Native.SupportsVibrate)
        Add(chkAlarmEndLevelVibrate);
      Add(chkAlarmEndLevelSpeech);
      Add(_chkEarlyWarningSound);
      if (XPlatform.Native.SupportsVibrate)
        Add(_chkEarlyWarningVibrate);
      Add(_chkEarlyWarningSpeech);

      // The handler is subscribed first and then called directly, so the enabled state is correct
      // from the start and follows later subscription changes.
      App.SubscriptionLevel.Changed += UpdateEarlyWarningOptions;
      UpdateEarlyWarningOptions();
    }

    /// <summary>
    /// Enables the early-warning checkboxes only when App.UserHasFeatureEarlyWarningAlarm is true;
    /// their checked values in the model are left as they are.
    /// </summary>
    private void UpdateEarlyWarningOptions()
    {
      _chkEarlyWarningSound.Enabled = App.UserHasFeatureEarlyWarningAlarm;
      // The vibrate checkbox only exists when the platform supports vibrate, hence the null check.
      if (_chkEarlyWarningVibrate != null)
        _chkEarlyWarningVibrate.Enabled = App.UserHasFeatureEarlyWarningAlarm;
      _chkEarlyWarningSpeech.Enabled = App.UserHasFeatureEarlyWarningAlarm;
    }
  }
}
