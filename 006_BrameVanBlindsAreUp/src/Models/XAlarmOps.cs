/*
 * Turns the alarm, vibration and speech settings held in an XBlindsModel into platform calls for
 * end-of-level, early-warning and call-the-clock events. The alarm methods run on the UI thread,
 * re-posting themselves when called from elsewhere. Each picks a sound from internal resources,
 * system sounds or imported files, then arms a one-shot timer that stops audio after the
 * configured seconds. The combined alarm-plus-speech methods stop everything, take a fresh
 * cancellation token, play the alarm from a background thread, and queue speech that waits for the
 * audio to end. StopAlarmSounds cancels the token, timer, audio and speech together, so each new
 * event cuts off the previous one.
 */
using XLib.Extras.TextToSpeech;
using System.Text;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Resources;
using XLib;
using System.Timers;

namespace BrameVan.BlindsAreUp.Models
{
    public class XAlarmOps
    {
        private XBlindsModel _blindsModel;
        private XTextToSpeech? _textToSpeech;
        /// <summary>
        /// Parallel arrays: the display name at index i plays the resource at the same index, so
        /// both must keep the same order and length.
        /// </summary>
        public readonly string[] InternalAlarmSoundDisplayNames = new string[] { "Magic", "Marimba", "Tannoy", "Wooga" };

        public readonly string[] InternalAlarmSoundResourceNames = new string[] { "Sounds\\computer_magic.wav", "Sounds\\marimba.wav", "Sounds\\tannoy.wav", "Sounds\\submarine_dive.wav" };

        /// <summary>
        /// Token for the current combined alarm-and-speech sequence. Each such call replaces it,
        /// and StopAlarmSounds cancels it.
        /// </summary>
        private CancellationTokenSource? _ctsSoundLevelChangeAlarmAndSpeech;

        /// <summary>
        /// One-shot timer, created on first use, that stops audio once the maximum alarm length has
        /// passed.
        /// </summary>
        private System.Timers.Timer? _timerCancelAudio;
        /// <summary>
        /// Token of the most recent Speak call; CancelSpeech cancels only that one.
        /// </summary>
        private CancellationTokenSource? _ctsSpeech;

        public XAlarmOps(XBlindsModel m)
        {
            this._blindsModel = m;

            // May be null on a platform without text-to-speech; in that case Speak only logs the
            // missing instance.
            _textToSpeech = XPlatform.Native.GetTextToSpeech();

            if (_textToSpeech != null)
            {
                //Primer on startup so subsequent use more quickly
                XObject.PostToBackgroundThread(() => { Speak(""); });
            }
        }

        public void StopAlarmSounds()
        {
            // Runs on the UI thread and blocks until done, so on return the sequence token, timer,
            // audio and speech have all been cancelled before the caller starts a new sound.
            XObject.RunOnUIThreadAndWait(() =>
            {
                _ctsSoundLevelChangeAlarmAndSpeech?.Cancel();

                CancelAudio();

                CancelSpeech();
            });
        }

        private async Task WaitForAudioToFinish()
        {
            // Wait for sound to start
            await Task.Delay(100);

            // Polls every 100 ms until the platform reports no audio playing, then stops both
            // audio kinds explicitly.
            while (XPlatform.Native.IsPlayingAudio())
            {
                await Task.Delay(100);
            }

            XPlatform.Native.StopAudio();

            XPlatform.Native.StopSystemSound();
        }

        public void SoundLevelChangeAlarmAndSpeech()
        {
            // Must run before the new token is created: StopAlarmSounds cancels whatever token is
            // stored, so calling it afterwards would cancel this very sequence.
            StopAlarmSounds();

            _ctsSoundLevelChangeAlarmAndSpeech = new CancellationTokenSource();
            CancellationToken cancellationToken = _ctsSoundLevelChangeAlarmAndSpeech.Token;

            XObject.PostToBackgroundThread(() => {
                // Each step rechecks the token, because another event's StopAlarmSounds can cancel
                // this sequence between steps.
                if (!cancellationToken.IsCancellationRequested)
                {
                    CancelAudio(false);
                    CancelSpeech();

                    if (!cancellationToken.IsCancellationRequested)
                    {
                        // Passes stopAlarms false; with true, StopAlarmSounds would cancel this
                        // sequence's own token and the speech step below would be skipped. Waiting
                        // here makes the alarm start before speech is queued, and the speech then
                        // waits for that audio to finish.
                        XObject.RunOnUIThreadAndWait(() => { SoundEndOfLevelAlarmAndVibrate(false); });
                    }

                    if (!cancellationToken.IsCancellationRequested)
                    {
                        SpeakStartOfLevelSpeech();
                    }
                }
            });
        }

        public void SoundEndOfLevelAlarmSoundOnly()
        {
            SoundEndOfLevelAlarmAndVibrate(true, false);
        }

        public void SoundEndOfLevelAlarmAndVibrate(bool stopAlarms = true, bool vibrate = true)
        {
            // When the helper reports true because the call was handed to the UI thread, this
            // invocation returns and the re-posted call, with the same arguments, does the work.
            if (XObject.PostIfNotOnUIThread(() => { SoundEndOfLevelAlarmAndVibrate(stopAlarms, vibrate); }))
            {
                return;
            }

            try
            {
                if (_blindsModel.EndOfLevelAlarmEnabled)
                {
                    if (stopAlarms)
                    {
                        StopAlarmSounds();
                    }

                    PlayAlarmSound(_blindsModel.EndOfLevelAlarmSoundName, _blindsModel.MaxAlarmLength,
                        _blindsModel.EndOfLevelAlarmSoundPlayLocally);
                }

                // Vibration depends only on its own settings, so it happens even when the alarm
                // sound is disabled.
                if (vibrate && _blindsModel.AlarmVibrate)
                {
                    EndOfLevelAlarmDoVibrate();
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }

        public void SoundEarlyWarningAlarmSoundOnly()
        {
            SoundEarlyWarningAlarmAndVibrate(true, false);
        }

        public void SoundEarlyWarningAlarmAndVibrate(bool stopAlarms = true, bool vibrate = true)
        {
            if (XObject.PostIfNotOnUIThread(() => { SoundEarlyWarningAlarmAndVibrate(stopAlarms, vibrate); }))
            {
                return;
            }

            try
            {
                if (_blindsModel.EarlyWarningAlarmEnabled)
                {
                    if (stopAlarms)
                    {
                        StopAlarmSounds();
                    }

                    PlayAlarmSound(_blindsModel.EarlyWarningAlarmSoundName, _blindsModel.EarlyWarningMaxAlarmLength,
                        _blindsModel.EarlyWarningAlarmSoundPlayLocally);
                }

                if (vibrate && _blindsModel.EarlyWarningAlarmVibrate)
                {
                    EarlyWarningAlarmDoVibrate();
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }

        public void SoundEarlyWarningAlarmVibrateSpeech()
        {
            // Same sequence and ordering rules as SoundLevelChangeAlarmAndSpeech, using the
            // early-warning alarm and early-warning text.
            StopAlarmSounds();

            _ctsSoundLevelChangeAlarmAndSpeech = new CancellationTokenSource();
            CancellationToken cancellationToken = _ctsSoundLevelChangeAlarmAndSpeech.Token;

            XObject.PostToBackgroundThread(() => {
                if (!cancellationToken.IsCancellationRequested)
                {
                    CancelAudio(false);
                    CancelSpeech();

                    if (!cancellationToken.IsCancellationRequested)
                    {
                        XObject.RunOnUIThreadAndWait(() => { SoundEarlyWarningAlarmAndVibrate(false); });
                    }

                    if (!cancellationToken.IsCancellationRequested)
                    {
                        SpeakEarlyWarning();
                    }
                }
            });
        }

        public void SoundCallTheClockTimesUpSoundOnly()
        {
            if (XObject.PostIfNotOnUIThread(() => { SoundCallTheClockTimesUpSoundOnly(); }))
            {
                return;
            }

            try
            {
                CallTheClockModel ctcm = _blindsModel.SidebarModel.CallTheClockModel;

                // Unlike the level alarms, this always stops running sounds first and never
                // vibrates.
                if (ctcm.TimesUpAlarmEnabled)
                {
                    StopAlarmSounds();
                    PlayAlarmSound(ctcm.TimesUpAlarmSoundName, ctcm.TimesUpMaxAlarmLength, ctcm.TimesUpAlarmSoundPlayLocally);
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
        }

        /// <summary>
        /// Checks the same three sources, in the same order, as PlayAlarmSound, so a name accepted
        /// here will be played.
        /// </summary>
        public bool AlarmSoundExists(string soundDisplayName)
        {
            return Array.IndexOf<string>(InternalAlarmSoundDisplayNames, soundDisplayName) != -1
                || XPlatform.Native.GetSystemSoundType(soundDisplayName) != XSystemSoundType.Unknown
                || XResources.IsImportedSoundFile(soundDisplayName);
        }

        private void PlayAlarmSound(string soundDisplayName, int maxAlarmLength, bool playLocally)
        {
            int internalAlarmSoundIndex = Array.IndexOf<string>(InternalAlarmSoundDisplayNames, soundDisplayName);

            // The bounds check keeps a display name without a matching resource entry from
            // indexing past the resource array.
            if (internalAlarmSoundIndex >= 0 && internalAlarmSoundIndex < InternalAlarmSoundResourceNames.Length)
            {
                // Internal sound
                string soundResourceName = InternalAlarmSoundResourceNames[internalAlarmSoundIndex];

                XPlatform.Native.PlayAudioResource(soundResourceName, playLocally);
            }
            else if (XPlatform.Native.GetSystemSoundType(soundDisplayName) != XSystemSoundType.Unknown)
            {
                // System notification sound
                XPlatform.Native.PlaySystemSound(soundDisplayName, maxAlarmLength * 1000, playLocally);
            }
            else if (XResources.IsImportedSoundFile(soundDisplayName))
            {
                // Imported sound file
                string soundFilename = XResources.ImportedSoundsFullPathAndFilename(soundDisplayName);

                XPlatform.Native.PlayAudioFile(soundFilename, playLocally);
            }

            // Scheduled on every call, even when no source matched the name.
            ScheduleCancelAudio(maxAlarmLength);
        }

        private void ScheduleCancelAudio(int delaySecs)
        {
            if (_timerCancelAudio == null)
            {
                _timerCancelAudio = new System.Timers.Timer();
                // With AutoReset off, the timer fires once per Start; starting it again before it
                // elapses restarts the countdown with the new interval. Elapsed is raised on a
                // thread-pool thread.
                _timerCancelAudio.AutoReset = false;
                _timerCancelAudio.Elapsed += delegate (object? s, ElapsedEventArgs e)
                {
                    CancelAudio(true);
                };
            }

            // Seconds to milliseconds; for example, 30 becomes 30000. A value of zero or less
            // makes the Interval setter throw ArgumentException, which the calling alarm methods
            // catch and log.
            _timerCancelAudio.Interval = delaySecs * 1000;
            _timerCancelAudio.Start();
        }

        private void CancelAudio(bool fade = false)
        {
            // Stopping the timer keeps a pending cancel from cutting a newly started sound short.
            _timerCancelAudio?.Stop();
            XPlatform.Native.StopAudio();
            XPlatform.Native.StopSystemSound();
        }

        /// <summary>
        /// Maps the end-of-level vibrate setting to a pattern; a value other than the three listed
        /// vibrates nothing.
        /// </summary>
        public void EndOfLevelAlarmDoVibrate()
        {
            if (_blindsModel.AlarmVibrateNum == XBlindsModel.AlarmVibrateType.Short)
            {
                XPlatform.Native.Vibrate(new long[] { 0, 1000 });
            }
            else if (_blindsModel.AlarmVibrateNum == XBlindsModel.AlarmVibrateType.Long)
            {
                XPlatform.Native.Vibrate(new long[] { 0, 2000 });
            }
            else if (_blindsModel.AlarmVibrateNum == XBlindsModel.AlarmVibrateType.Repeated)
            {
                XPlatform.Native.Vibrate(new long[] { 0, 750, 500, 750, 500, 750 });
            }
        }

        public void EarlyWarningAlarmDoVibrate()
        {
            if (_blindsModel.EarlyWarningAlarmVibrateNum == XBlindsModel.AlarmVibrateType.Short)
            {
                XPlatform.Native.Vibrate(new long[] { 0, 1000 });
            }
            else if (_blindsModel.EarlyWarningAlarmVibrateNum == XBlindsModel.AlarmVibrateType.Long)
            {
                XPlatform.Native.Vibrate(new long[] { 0, 2000 });
            }
            else if (_blindsModel.EarlyWarningAlarmVibrateNum == XBlindsModel.AlarmVibrateType.Repeated)
            {
                XPlatform.Native.Vibrate(new long[] { 0, 750, 500, 750, 500, 750 });
            }
        }

        /// <summary>
        /// The test methods ignore the enabled flags and skip only blank text, so a phrase can be
        /// previewed while its setting is switched off.
        /// </summary>
        public void TestSpeakStartTournament()
        {
            if (!string.IsNullOrWhiteSpace(_blindsModel.AlarmSpeechStartTournament))
            {
                Speak(_blindsModel.AlarmSpeechStartTournament);
            }
        }

        public void TestSpeakBlindsAreUp()
        {
            if (!string.IsNullOrWhiteSpace(_blindsModel.AlarmSpeechNewLevel))
            {
                Speak(_blindsModel.AlarmSpeechNewLevel);
            }
        }

        public void TestSpeakEarlyWarningLevelAlarm()
        {
            if (!string.IsNullOrWhiteSpace(_blindsModel.EarlyWarningAlarmLevelSpeech))
            {
                Speak(_blindsModel.EarlyWarningAlarmLevelSpeech);
            }
        }

        public void TestSpeakEarlyWarningBreakAlarm()
        {
            if (!string.IsNullOrWhiteSpace(_blindsModel.EarlyWarningAlarmBreakSpeech))
            {
                Speak(_blindsModel.EarlyWarningAlarmBreakSpeech);
            }
        }

        public void TestSpeakBlindAmounts()
        {
            // No blank check is needed here, because the text always contains the blind amounts.
            Speak(BlindAmountsSpeechText(_blindsModel.getCurrentBlind()));
        }

        public void TestSpeakBreakAnnouncement()
        {
            if (!string.IsNullOrWhiteSpace(_blindsModel.AlarmSpeechBreakAnnouncement))
            {
                Speak(_blindsModel.AlarmSpeechBreakAnnouncement);
            }
        }

        public void SpeakStartOfTournament()
        {
            if (_blindsModel.AlarmSpeechEnabled)
            {
                // Speaks the start-of-tournament message and the blind amounts, but not the
                // new-level message.
                SpeakBlindAmounts(_blindsModel.getCurrentBlind(), false, true);
            }
        }

        public void SpeakStartOfLevelSpeech(bool newLevelMessage = true)
        {
            if (_blindsModel.AlarmSpeechEnabled)
            {
                if (_blindsModel.IsOnBreak)
                {
                    // During a break, the announcement is spoken unless the current blind is
                    // marked ShowAsPause, in which case nothing is said.
                    if (_blindsModel.getCurrentBlind().ShowAsPause == false)
                    {
                        SpeakBreakAnnouncement();
                    }
                }
                else
                {
                    SpeakBlindAmounts(_blindsModel.getCurrentBlind(), newLevelMessage);
                }
            }
        }

        /// <summary>
        /// Joins the enabled parts with ". ", e.g. "Shuffle up" + "Blinds are up" + amounts gives
        /// "Shuffle up. Blinds are up. 100, 200." Nothing is spoken when every part is disabled or
        /// blank.
        /// </summary>
        private void SpeakBlindAmounts(XBlind b, bool newLevelMessage = true, bool startTournamentMessage = false)
        {
            StringBuilder sb = new StringBuilder();

            if (startTournamentMessage)
            {
                if (_blindsModel.AlarmSpeechStartTournamentEnabled &&
                    !string.IsNullOrWhiteSpace(_blindsModel.AlarmSpeechStartTournament))
                {
                    sb.Append(_blindsModel.AlarmSpeechStartTournament);
                    sb.Append(". ");
                }
            }

            if (newLevelMessage)
            {
                if (_blindsModel.AlarmSpeechNewLevelEnabled &&
                    !string.IsNullOrWhiteSpace(_blindsModel.AlarmSpeechNewLevel))
                {
                    sb.Append(_blindsModel.AlarmSpeechNewLevel);
                    sb.Append(". ");
                }
            }

            if (_blindsModel.AlarmSpeechBlindAmountsEnabled)
            {
                sb.Append(BlindAmountsSpeechText(b));
            }

            string speechText = sb.ToString();

            if (!string.IsNullOrWhiteSpace(speechText))
            {
                Speak(speechText);
            }
        }

        private void SpeakBreakAnnouncement()
        {
            if (_blindsModel.AlarmSpeechBreakAnnouncementEnabled &&
                !string.IsNullOrWhiteSpace(_blindsModel.AlarmSpeechBreakAnnouncement))
            {
                Speak(_blindsModel.AlarmSpeechBreakAnnouncement);
            }
        }

        public void SpeakEarlyWarning()
        {
            if (_blindsModel.EarlyWarningAlarmSpeechEnabled)
            {
                // Uses the break text while on a break and the level text otherwise.
                string earlyWarningSpeech = _blindsModel.IsOnBreak ? _blindsModel.EarlyWarningAlarmBreakSpeech : _blindsModel.EarlyWarningAlarmLevelSpeech;

                if (!string.IsNullOrWhiteSpace(earlyWarningSpeech))
                {
                    Speak(earlyWarningSpeech);
                }
            }
        }

        /// <summary>
        /// Returns to the caller at its first await; callers do not await it, so the text is spoken
        /// in the background after the current alarm audio.
        /// </summary>
        private async Task Speak(string text)
        {
            if (XLog.AssertNotNull(_textToSpeech, nameof(_textToSpeech), nameof(Speak)))
            {
                try
                {
                    // A new source for each call, so a later CancelSpeech cancels only this most
                    // recent call.
                    _ctsSpeech = new CancellationTokenSource();
                    CancellationToken cancellationToken = _ctsSpeech.Token;

                    await WaitForAudioToFinish();

                    // Checked after the wait so that a StopAlarmSounds arriving during the wait
                    // keeps this text from being spoken.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        await _textToSpeech!.SpeakAsync(text);
                    }
                }
                catch (Exception ex)
                {
                    XLog.Error(ex);
                }
            }
        }

        private void CancelSpeech()
        {
            // Cancels a call still waiting for audio to finish and also stops speech that is
            // already playing.
            _ctsSpeech?.Cancel();
            _textToSpeech?.Cancel();
        }

        /// <summary>
        /// For example, intro "Blinds", small blind 100, big blind 200, ante 25 and ante intro
        /// "ante" give "Blinds 100, 200, ante 25."; with no ante the result is "Blinds 100, 200."
        /// </summary>
        private string BlindAmountsSpeechText(XBlind b)
        {
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(_blindsModel.AlarmSpeechBlindAmountsIntro))
            {
                sb.Append(_blindsModel.AlarmSpeechBlindAmountsIntro);
                sb.Append(" ");
            }

            sb.Append($@"{b.SmallBlind:G0}, {b.BigBlindAmount:G0}");

            // The ante is spoken only when the blind has one and its amount is positive.
            if (b.HasAnte && b.AnteAmount > 0)
            {
                if (!string.IsNullOrWhiteSpace(_blindsModel.AlarmSpeechAnteAmountIntro))
                {
                    sb.Append(", ");
                    sb.Append(_blindsModel.AlarmSpeechAnteAmountIntro);
                    sb.Append(" ");
                }

                sb.Append($@"{b.AnteAmount:G0}");
            }

            sb.Append('.');

            return sb.ToString();
        }
    }
}
