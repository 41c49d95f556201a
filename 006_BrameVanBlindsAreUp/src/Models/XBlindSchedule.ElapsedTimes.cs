/*
 * Adds blind levels to the schedule and turns the elapsed start and end times of a level or its
 * break into display text. GetElapsedTimesForLevel gets the raw seconds from its out-parameter
 * overload and formats each one with FormatTime.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Text;
using XLib;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.Models.SaveLoad;

namespace BrameVan.BlindsAreUp.Models
{
    // ================================================================================================================================
    /**
    * A tournament blind schedule: its blind levels and breaks, chip stacks, chip list and the chip and payout calculators.
    */
    public partial class XBlindSchedule : XObject
    {

        static XBlindSchedule()
        {
            // Sets the shared id counter to 1 once, before the class is first used.
            _nextId = 1;
        }
        
        
        public void Add(int sb, int levelLength)
        {
            // Levels are numbered from 1 in the order they are added.
            int level = _blinds.Count + 1;
            var b = new XBlind(this, level, sb);
            b.LevelLength = levelLength;
            _blinds.Add(b);
        }
        public string GetElapsedTimesForLevel(int blindLevel, bool breakTimings, float defaultLevelLength, bool useScheduleLevelLengths)
        {
            int startSeconds;
            int endSeconds;
            bool hasIndefiniteBreak;

            if (!GetElapsedTimesForLevel(blindLevel, breakTimings, defaultLevelLength, 
                                         useScheduleLevelLengths, out startSeconds, out endSeconds, out hasIndefiniteBreak)) {
                // An empty string is returned when the overload gives no times for this level.
                return "";
            }

            // Seconds are shown for both times if either one is not a whole minute, so 600 and 630
            // give 00:10:00 and 00:10:30.
            bool showingSeconds = ((startSeconds % 60) > 0) || ((endSeconds % 60) > 0);
            bool showingIndefiniteBreak = breakTimings && GetBlind(blindLevel).BreakLengthIsIndefinite;
            var sb = new StringBuilder();
            if (breakTimings) {
                sb.Append("Elapsed times for Break:");
            } else { 
                sb.Append($"Elapsed times for Level {blindLevel}:");        
            }
            sb.Append("\n    Start: " + FormatTime(startSeconds, showingSeconds));
            // An indefinite break has no end time, so only its start is shown.
            if (showingIndefiniteBreak) {
                // Show nothing
            } else {
                sb.Append("\n    End: " + FormatTime(endSeconds, showingSeconds));
                if (hasIndefiniteBreak) {
                    sb.Append("\n    (Plus Indefinite Breaks)");  
                }
            }

            return sb.ToString();
        }


        public static string FormatTime(int seconds, bool showSeconds)
        {
            // For example, 3725 seconds gives 1 hour, floor(125 / 60) = 2 minutes and 5 seconds,
            // so the result is 01:02:05 with seconds or 01:02 without; 100 or more hours print
            // with three digits.
            int hoursToday = (int) Math.Floor((float) seconds / (60 * 60));
            int minutesToday = (int) Math.Floor((float) (seconds - ((float) hoursToday * 60 * 60)) / 60);
            int secondsToday = seconds % 60;
            string timeTodayString = hoursToday.ToString("00") + ":" + minutesToday.ToString("00");
            if (showSeconds) {
                timeTodayString += ":" + secondsToday.ToString("00");
            }
            return timeTodayString;
        }    

    }
}
