/*
 * Runs the countdown clock a host starts when a player is put on the clock. A one-second
 * System.Timers.Timer counts _secondsRemaining down from TimeAllowedSeconds, and UpdateTimerText
 * turns each count into CountdownTimerText and ClockBackgroundColor. When the count reaches zero,
 * the owning XBlindsModel plays the time's-up sound. The next tick then stops the timer and shows
 * the localized time-is-up text. Four settings are read from app settings at construction and
 * written back whenever one of them changes, and StartStopClock toggles between starting a fresh
 * countdown and stopping and hiding the clock.
 */
using System.Drawing;
using XLib;

using System.Timers;
using BrameVan.BlindsAreUp.Features.Language;

namespace BrameVan.BlindsAreUp.Models.Sidebar;

public class CallTheClockModel : XObject
{
    // Backpointer to the XBlindsModel object that owns us
    private XBlindsModel _blindsModel;

    // Fields
    private System.Timers.Timer _timer;
    /// <summary>
    /// -1 means no countdown is running or the count has already passed zero; ticks never decrement
    /// below -1, and UpdateTimerText treats -1 as finished.
    /// </summary>
    private int _secondsRemaining = -1;

    // Constructor
    public CallTheClockModel(XBlindsModel bm)
    {
        _blindsModel = bm;

        // Initialize non-persisted fields
        TimeAllowedSeconds = 30;

        // Initialize persisted fields to defaults
        TimesUpAlarmEnabled = true;
        TimesUpAlarmSoundName = "Wooga";
        TimesUpMaxAlarmLength = 5;
        TimesUpAlarmSoundPlayLocally = false;
        ShowClock = false;
        CountdownTimerText = "0:00";
        ClockBackgroundColor = Color.DarkRed;

        _timer = new System.Timers.Timer
        {
            Interval = 1000
        };
        // Elapsed fires on every 1000 ms interval until StopTimer is called, and each firing runs
        // one tick.
        _timer.Elapsed += (s, e) => { _timer_Tick(); };


        // Restore persisted fields
        // (any not found will be left at defaults set above)
        LoadSettings();

        // Save settings may need to be saved whenever one of these properties change - bind these properties to trigger a save when changed
        Bind(nameof(TimeAllowedSeconds), SaveSettings);
        // These bindings, like the one above, are attached after LoadSettings, so the restored
        // values are assigned before any save handler is hooked up.
        Bind(nameof(TimesUpAlarmEnabled), SaveSettings);
        Bind(nameof(TimesUpAlarmSoundName), SaveSettings);
        Bind(nameof(TimesUpMaxAlarmLength), SaveSettings);

        // If a language string that our CountdownTimerText property uses has changed, refresh the value
        Bind(LangStrings.Instance, nameof(LangStringId.sidebar_call_the_clock_time_is_up), UpdateTimerText);
    }

    #region Custom properties

    public int TimeAllowedSeconds
    { get => GetInt(); set => Set(value); }

    #endregion

    #region Properties that are in config
    public bool TimesUpAlarmEnabled
    { get => GetBool(); set => Set(value); }

    public string TimesUpAlarmSoundName
    { get => GetString();  set => Set(value); }

    public int TimesUpMaxAlarmLength
    { get => GetInt();  set => Set(value); }
    #endregion
    public bool TimesUpAlarmSoundPlayLocally
    { get => Get<bool>();  set => Set(value); }


    public bool ShowClock
    { get => GetBool();  set => Set(value); }

    public string CountdownTimerText
    { get => GetString(); set => Set(value); }

    public Color ClockBackgroundColor
    { get => Get<Color>();  set => Set(value); }


    // Public methods
    public void OnCallTheClockClicked()
    {
        InitTimer();
        ShowClock = true;
        StartTimer();
    }
    public void OnStopClicked()
    {
        StopTimer();
        ShowClock = false;

    }

    public void StartStopClock()
    {
        if (!ShowClock)
            OnCallTheClockClicked();
        else
            OnStopClicked();
    }

    #region Private methods - timer related

    private void _timer_Tick()
    {
        // The guard keeps the count at -1 once finished, so the tick after zero lands in
        // UpdateTimerText's else branch, which stops the timer.
        if (_secondsRemaining >= 0)
            _secondsRemaining--;
        UpdateTimerText();
    }

    private void InitTimer()
    {
        // Resetting the count and refreshing at once shows the full time before the first tick,
        // e.g. 30 seconds shows "0:30".
        _secondsRemaining = TimeAllowedSeconds;
        UpdateTimerText();
    }
    private void StartTimer()
    {
        // Stopping before starting restarts the one-second interval, so a restart while running
        // doesn't deliver an early first tick.
        _timer.Stop();
        _timer.Start();
    }
    private void StopTimer()
    {
        _secondsRemaining = -1;
        _timer.Stop();
    }

    private void UpdateTimerText()
    {
        // Set the background color
        ClockBackgroundColor = _secondsRemaining <= 10 ? Color.Red : Color.DarkRed;

        if (_secondsRemaining >= 0)
        {
            // Set the countdown timer text
            var minutes = (int)Math.Floor((double)_secondsRemaining / 60);
            var seconds = _secondsRemaining % 60;
            CountdownTimerText = minutes.ToString() + ":" + seconds.ToString("00");

            // Timer hit 0? The run the actions for Time is up!
            if (_secondsRemaining == 0)
            {
                // Setting -1 here makes the sound play only once; the next tick skips the
                // decrement and takes the else branch.
                _secondsRemaining = -1;
                _blindsModel.SoundCallTheClockTimesUpSoundOnly();
            }
        }
        else
        {
            // This branch also runs when the language string changes while no countdown is
            // running, so the text is re-read in the new language.
            StopTimer();
            CountdownTimerText = Lang.GetString(LangStringId.sidebar_call_the_clock_time_is_up);
        }
    }
    #endregion

    #region Private methods - Load/Save Settings 

    private void LoadSettings()
    {
        var settings = XPlatform.AppSettings();
        // The fallbacks here match the constructor's defaults, so a missing key leaves each value
        // as it was.
        TimeAllowedSeconds = settings.GetInt("CallTheClock.TimeAllowedSeconds", 30);
        TimesUpMaxAlarmLength = settings.GetInt("CallTheClock.TimesUpMaxAlarmLength", 5);
        TimesUpAlarmSoundName = settings.GetString("CallTheClock.TimesUpAlarmSoundName", "Wooga");
        TimesUpAlarmEnabled = settings.GetBoolean("CallTheClock.TimesUpAlarmEnabled", true);
    }

    private void SaveSettings()
    {
        var settings = XPlatform.AppSettings();
        settings.SetInt("CallTheClock.TimeAllowedSeconds", TimeAllowedSeconds);
        settings.SetInt("CallTheClock.TimesUpMaxAlarmLength", TimesUpMaxAlarmLength);
        settings.SetString("CallTheClock.TimesUpAlarmSoundName", TimesUpAlarmSoundName);
        settings.SetBoolean("CallTheClock.TimesUpAlarmEnabled", TimesUpAlarmEnabled);
    }
    #endregion

}
