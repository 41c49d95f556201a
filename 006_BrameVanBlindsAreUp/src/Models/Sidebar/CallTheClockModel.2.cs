/*
 * Runs a countdown for calling the clock. A click resets the remaining seconds and starts a
 * one-second timer. Each tick lowers the count and updates the text and background colour.
 * Reaching zero sounds the alarm through the blinds model, and one more tick shows the time's-up
 * text and stops the timer. The four alarm and duration settings are read from app settings at
 * construction and written back when any of them changes.
 */
using System;
using System.Drawing;
using System.Timers;

using XLib;
using BrameVan.BlindsAreUp.Models;

namespace BrameVan.BlindsAreUp.Models.Sidebar
{
	public partial class CallTheClockModel : XObject
	{
		public CallTheClockModel(XBlindsModel blindsModel)
		{
			_blindsModel = blindsModel;
			TimeAllowedSeconds = 30;
			TimesUpAlarmEnabled = true;
			TimesUpAlarmSoundName = "Wooga";
			TimesUpMaxAlarmLength = 5;
			ShowClock = false;
			CountdownTimerText = "0:00";
			ClockBackgroundColor = Color.DarkRed;

			// System.Timers.Timer raises Elapsed on a thread-pool thread, so ticks and the
			// property sets they make do not run on the UI thread.
			_timer = new Timer()
			{
				Interval = 1000
			};
			_timer.Elapsed += (object s, ElapsedEventArgs e) => { _timer_Tick(); };

			// Settings are loaded before the bindings are registered, so the loaded values are in
			// place before any SaveSettings handler is attached.
			LoadSettings();
			Bind(nameof(TimeAllowedSeconds), SaveSettings, false);
			Bind(nameof(TimesUpAlarmEnabled), SaveSettings, false);
			Bind(nameof(TimesUpAlarmSoundName), SaveSettings, false);
			Bind(nameof(TimesUpMaxAlarmLength), SaveSettings, false);
		}

		#region Public properties

		public int TimeAllowedSeconds
		{
			get { return GetInt(); }
			set { Set(value); }
		}

		public bool TimesUpAlarmEnabled
		{
			get { return GetBool(); }
			set { Set(value); }
		}

		public string TimesUpAlarmSoundName
		{
			get { return GetString(); }
			set { Set(value); }
		}

		public int TimesUpMaxAlarmLength
		{
			get { return GetInt(); }
			set { Set(value); }
		}

		public bool ShowClock
		{
			get { return GetBool(); }
			set { Set(value); }
		}

		public string CountdownTimerText
		{
			set { Set(value); }
		}

		public Color ClockBackgroundColor
		{
			set { Set(value); }
		}

		#endregion

		#region Public methods

		public void OnCallTheClockClicked()
		{
			// Resetting the count first makes the clock show the full allowed time as soon as it
			// appears, before the first tick.
			InitTimer();
			ShowClock = true;
			StartTimer();
		}

		public void OnStopClicked()
		{
			StopTimer();
			ShowClock = false;
		}

		#endregion

		#region Private methods

		void _timer_Tick()
		{
			// The count stops at -1: from 0, one more tick takes it to -1, which UpdateTimerText
			// treats as time up.
			if (_secondsRemaining >= 0)
			{
				_secondsRemaining--;
			}
			UpdateTimerText();
		}

		void InitTimer()
		{
			_secondsRemaining = TimeAllowedSeconds;
			UpdateTimerText();
		}
		void StartTimer()
		{
			_timer.Stop();
			_timer.Start();
		}

		void StopTimer()
		{
			_timer.Stop();
		}

		void UpdateTimerText()
		{
			if (_secondsRemaining >= 0)
			{
				ClockBackgroundColor = (_secondsRemaining <= 10) ? Color.Red : Color.DarkRed;
				// For 75 seconds, 75 / 60 floors to 1 and 75 % 60 is 15, shown as "1:15"; 5
				// seconds shows "0:05".
				int minutes = (int)Math.Floor((double)_secondsRemaining / 60.0);
				int seconds = _secondsRemaining % 60;
				CountdownTimerText = minutes.ToString() + ":" + seconds.ToString("00");
				// The alarm sounds on the tick that reaches 0, which still shows "0:00"; the next
				// tick shows the time's-up text.
				if (_secondsRemaining == 0)
				{
					_blindsModel.SoundCallTheClockTimesUpSoundOnly();
				}
			}
			else
			{
				StopTimer();
				CountdownTimerText = "TIME'S UP!";
			}
		}

		#endregion

		#region Save/restore

		void LoadSettings()
		{
			var settings = XPlatform.AppSettings(true);
			TimeAllowedSeconds = settings.GetInt("CallTheClock.TimeAllowedSeconds", 30);
			TimesUpMaxAlarmLength = settings.GetInt("CallTheClock.TimesUpMaxAlarmLength", 5);
			TimesUpAlarmSoundName = settings.GetString("CallTheClock.TimesUpAlarmSoundName", "Wooga");
			TimesUpAlarmEnabled = settings.GetBoolean("CallTheClock.TimesUpAlarmEnabled", true);
		}

		void SaveSettings()
		{
			var settings = XPlatform.AppSettings(true);
			settings.SetInt("CallTheClock.TimeAllowedSeconds", TimeAllowedSeconds);
			settings.SetInt("CallTheClock.TimesUpMaxAlarmLength", TimesUpMaxAlarmLength);
			settings.SetString("CallTheClock.TimesUpAlarmSoundName", TimesUpAlarmSoundName);
			settings.SetBoolean("CallTheClock.TimesUpAlarmEnabled", TimesUpAlarmEnabled);
		}

		#endregion
	}
}
