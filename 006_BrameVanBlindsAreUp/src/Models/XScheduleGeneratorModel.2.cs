using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using XLib;

namespace BrameVan.BlindsAreUp.Models
{
    public partial class XScheduleGeneratorModel : XObject
    {
        public int NumberOfPlayers { get { return GetInt(); } set { Set(value); } }
        public int TournamentLength { get { return GetInt(); } set { Set(value); } }
        public int SmallestChip { get { return GetInt(); } set { Set(value); } }
        public int StartingChipStack { get { return GetInt(); } set { Set(value); } }
        public int LevelLength { get { return GetInt(); } set { Set(value); } }
        public bool OverrideFirstBigBlind { get { return GetBool(); } set { Set(value); } }
        public int FirstBigBlind { get { return GetInt(); } set { Set(value); } }
        public bool Antes { get { return GetBool(); } set { Set(value); } }
        public bool BigBlindAnte { get { return GetBool(); } set { Set(value); } }

        // Public Methods
        public XScheduleGeneratorModel()
        {
            // Defaults apply only when nothing is stored; RestoreState below overwrites them with
            // any saved settings.
            NumberOfPlayers = 10;
            TournamentLength = 4;
            SmallestChip = 25;
            StartingChipStack = 3000;
            LevelLength = 20;
            OverrideFirstBigBlind = false;
            FirstBigBlind = 100;
            Antes = false;
            BigBlindAnte = true;

            // Restore runs before the delayed save task exists, so the property sets here and
            // above never schedule a save.
            RestoreState();

            // Each property change restarts a 500 ms delay, so a burst of edits is written to
            // settings once.
            _delayedSaveState = new XDelayedTask(SaveState, 500);
        }

        public XBlindSchedule CalculateSchedule()
        {
            return CalculateScheduleInternal();
        }

        public string CheckParameters()
        {
            if (NumberOfPlayers < 2)
                return "Number of Players must be at least 2.";
            if (TournamentLength < 1)
                return "Game Length must be at least 1 hour.";
            if (SmallestChip < 1)
                return "Smallest Chip value must be at least 1.";
            if (StartingChipStack < SmallestChip)
                return "Starting Chip Stack must be at least the size of the Smallest Chip.";
            if (LevelLength < 1 || LevelLength > 120)
                return "Level Length must be from 1 to " + 120 + ".";

            return null;
        }

        public int TargetNumberOfLevels
        {
            get
            {
                // Integer division drops a partial level: 4 hours of 25-minute levels gives 240 /
                // 25 = 9 levels.
                return TournamentLengthMins / LevelLength;
            }
        }

        private int TournamentLengthMins
        {
            get
            {
                // The minute override only takes effect when it is longer than one level;
                // otherwise the whole-hour length is used.
                if (OverrideTournamentLengthMins > LevelLength)
                    return OverrideTournamentLengthMins;
                return TournamentLength * 60;
            }
        }

        public Task<XBlindSchedule> QuickSetupAsync(
            int numberOfPlayers, int tourneyLengthMins, int smallestChip, int startingStack,
            int levelLength, bool antes, bool bigblindAnte)
        {
            // Set the calculation values

            return Task.Run(() =>
            {
                XLib.XObject.RunOnUIThreadAndWait(() =>
                {
                    NumberOfPlayers = numberOfPlayers;
                    // A minute count that is not a whole number of hours is rounded up to hours
                    // for the saved setting, e.g. 150 minutes becomes 3, while the exact minutes
                    // go into the override.
                    if (tourneyLengthMins % 60 > 0)
                        TournamentLength = (int)Math.Ceiling((float)tourneyLengthMins / 60);
                    else
                        TournamentLength = (int)Math.Round((float)tourneyLengthMins / 60, 0);
                    // The override must be set before CalculateSchedule runs and is cleared in the
                    // finally block, so it only affects this one quick setup.
                    OverrideTournamentLengthMins = tourneyLengthMins;
                    SmallestChip = smallestChip;
                    StartingChipStack = startingStack;
                    LevelLength = levelLength;
                    OverrideFirstBigBlind = false;
                    // A first big blind of -1 means "no override"; CalculateScheduleInternal
                    // ignores the override while it is -1.
                    FirstBigBlind = -1;
                    Antes = antes;
                    BigBlindAnte = bigblindAnte;
                });

                try
                {
                    // Runs off the UI thread after the properties have been set on it; a null
                    // return comes from failed parameter checks, and the property sets below then
                    // throw into the catch, which logs and returns null.
                    XBlindSchedule schedule = CalculateSchedule();

                    // Ensure the schedule is not set to display value as currency.
                    schedule.FormatChipValuesAsCurrency = false;
                    schedule.FormatChipValuesAs100ths = false;

                    // The starting and available chips are from the chip calc.
                    schedule.ChipStacks.StartingStackSize = startingStack;
                    schedule.ChipStacks.RebuysAvailable = false;
                    schedule.ChipStacks.RebuyStackSize = startingStack;
                    schedule.ChipStacks.AddOnsAvailable = false;
                    schedule.ChipStacks.AddOnStackSize = startingStack;
                    schedule.ChipStacks.EarlyBirdsAvailable = false;
                    schedule.ChipStacks.EarlyBirdChips = 1000;

                    // Set the schedule name and description.
                    string lenstr = (tourneyLengthMins > 0 && tourneyLengthMins % 60 > 0)
                        ? $"{tourneyLengthMins} mins" : $"{TournamentLength} hours";
                    string name = String.Format("{0:N0} chips, {1}, {2}-min levels", startingStack, lenstr, levelLength);
                    if (antes)
                        name += bigblindAnte ? ", big blind antes" : ", antes";
                    schedule.Name = name;
                    schedule.Description = "Schedule generated by Quick Setup.";

                    return schedule;
                }
                catch (Exception ex)
                {
                    XLog.Error(ex);
                    return null;
                }
                finally
                {
                    // Cleared even on failure so a later normal calculation falls back to
                    // TournamentLength hours.
                    OverrideTournamentLengthMins = 0;
                }
            });
        }

        // Protected Methods

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Every property change, including those made by quick setup, schedules a save.
            SaveStateDelayed();
        }

        // Private Methods

        private void SaveStateDelayed()
        {
            // Null during the constructor, so the defaults and restored values do not trigger a
            // save.
            _delayedSaveState?.Start();
        }

        private void SaveState()
        {
            var state = XPlatform.AppSettings(true);
            state.SetInt("GenStartingChipStack", StartingChipStack);
            state.SetInt("GenNumberOfPlayers", NumberOfPlayers);
            state.SetInt("GenTournamentLength", TournamentLength);
            state.SetInt("GenSmallestChip", SmallestChip);
            state.SetInt("GenLevelLength", LevelLength);
            state.SetBoolean("GenOverrideFirstBigBlind", OverrideFirstBigBlind);
            state.SetInt("GenFirstBigBlind", FirstBigBlind);
            state.SetBoolean("GenAntes", Antes);
            state.SetBoolean("GenBigBlindAnte", BigBlindAnte);
        }

        private void RestoreState()
        {
            var state = XPlatform.AppSettings(true);
            StartingChipStack = state.GetInt("GenStartingChipStack", 3000);
            NumberOfPlayers = state.GetInt("GenNumberOfPlayers", 10);
            TournamentLength = state.GetInt("GenTournamentLength", 4);
            SmallestChip = state.GetInt("GenSmallestChip", 25);
            LevelLength = state.GetInt("GenLevelLength", 20);
            OverrideFirstBigBlind = state.GetBoolean("GenOverrideFirstBigBlind", false);
            FirstBigBlind = state.GetInt("GenFirstBigBlind", 100);
            Antes = state.GetBoolean("GenAntes", false);
            BigBlindAnte = state.GetBoolean("GenBigBlindAnte", true);
        }

        private XBlindSchedule CalculateScheduleInternal()
        {
            try
            {
                var schedule = XBlindSchedule.NewEmptySchedule();
                // Validation must come before any division by SmallestChip or LevelLength below.
                ErrorMessage = CheckParameters();
                if (ErrorMessage != null)
                    return null;

                // Total chips in play; for example 10 players with 3000 chips gives 30000.
                int totalChips = StartingChipStack * NumberOfPlayers;

                int numberOfLevels = TargetNumberOfLevels;

                // Without an override the first big blind is two of the smallest chip, e.g. 50 for
                // 25-value chips.
                int startingBigBlind = (OverrideFirstBigBlind && FirstBigBlind != -1) ? GetNearestChipAmount(FirstBigBlind) : SmallestChip * 2;

                // With antes, the chip total is divided by 1.5 (big blind ante) or 1.25 (ordinary
                // ante), so the final blind is lower and antes keep the pot size in line.
                double BBA = Antes == true ? (BigBlindAnte == true ? 1.5 : 1.25) : 1;

                // The target last big blind is a tenth of all chips: 30000 / 10 / 1.5 = 2000 with
                // big blind antes.
                int lowestBigBlind = (int)(totalChips / 10 / BBA);

                if (lowestBigBlind > 100000000)
                    lowestBigBlind = 100000000;
                if (lowestBigBlind < 1)
                {
                    ErrorMessage = "Starting chip stack is too small.";
                    return null;
                }

                // Growth factor per level so the blinds reach the target after numberOfLevels
                // steps; 50 to 2000 over 12 levels gives about 1.36 per level.
                double const_increase = Math.Pow((double)lowestBigBlind / startingBigBlind, 1d / numberOfLevels);

                int priorBigBlindAmount = 0;
                int priorSmallBlindAmount = 0;

                // Up to four extra levels (fewer for levels over 15 minutes) continue past the
                // target so the schedule can reach an all-in level; one is taken back when antes
                // add their own level.
                int addLevels = Math.Min(4, (int)(60 / LevelLength));
                int scheduleLevels = numberOfLevels + addLevels;
                if (Antes == true)
                    scheduleLevels--;

                //Make sure ante appears beginning with blind where big blind is last blind bigger than 1 chip 
                bool chipflag = false;
                // With big blind antes the separate ante-free copy of the first ante level is
                // never added.
                if (BigBlindAnte == true)
                    chipflag = true;

                for (int iter = 1; iter <= scheduleLevels; iter++)
                {
                    // This is the ideal geometric value before it is snapped to recognised blind
                    // and chip amounts.
                    int bigBlindAmount = (int)(startingBigBlind * Math.Pow(const_increase, iter - 1));

                    int smallBlindAmount;
                    if (bigBlindAmount >= 100000000)
                    {
                        bigBlindAmount = 100000000;
                        smallBlindAmount = 50000000;
                    }
                    else
                    {
                        // Work out the ideal small blind value.
                        smallBlindAmount = XBlindLists.GetNearestBlindAmount(bigBlindAmount) / 2;

                        // Now adjust the sb or all-in-1chip value to a recognisable valid chip value.
                        smallBlindAmount = GetNearestChipAmount(smallBlindAmount);

                        // Now adjust the sb value to account for the smallest chip value, and avoid odd values.
                        if (smallBlindAmount == 70)
                            smallBlindAmount = bigBlindAmount < 140 ? 50 : 75;
                        // Small blinds of 70, 80, 125, 700 and 1400 are moved to rounder values,
                        // depending on the big blind or on the previous level.
                        if (smallBlindAmount == 80)
                            smallBlindAmount = bigBlindAmount <= 155 ? 75 : 80;
                        if (smallBlindAmount == 125)
                            smallBlindAmount = bigBlindAmount < 250 && priorSmallBlindAmount != 100 ? 100 : 150;
                        if (smallBlindAmount == 700)
                            smallBlindAmount = bigBlindAmount < 1400 ? 600 : 800;
                        if (smallBlindAmount == 1400)
                            smallBlindAmount = 1500;

                        // Now calculate the big blind amount to match.
                        bigBlindAmount = smallBlindAmount * 2;

                        // Now check to see if the values are still the same.
                        // The values are the same if the small blind is less than or equal to the prior small blind.
                        if (smallBlindAmount <= priorSmallBlindAmount)
                        {
                            // Update the big blind value as the smallest valid.
                            // Bypass the first update when there is a first big blind override, and the result is already going to be a valid level.
                            if (!(OverrideFirstBigBlind && iter == 2 && bigBlindAmount != priorBigBlindAmount))
                            {
                                // Get the next blind amount, greater than the previous small blind amount.
                                smallBlindAmount = GetNearestValidBlindAmount(XBlindLists.GetNextBlindAmount(priorSmallBlindAmount));

                                // Fix any small blind/all-in amounts that reprent odd values.
                                if (smallBlindAmount == 125)
                                    smallBlindAmount = 150;
                                if (smallBlindAmount == 175)
                                    smallBlindAmount = 200;
                                if (smallBlindAmount == 275)
                                    smallBlindAmount = 300;

                                bigBlindAmount = smallBlindAmount * 2;
                            }
                        }

                        // Level 1 keeps the override big blind rounded to a chip multiple, even if
                        // it is not twice the small blind.
                        if (OverrideFirstBigBlind && iter == 1)
                            bigBlindAmount = GetNearestChipAmount(startingBigBlind);
                    }

                    // For a straight up all-in level, maintain the small blind as one-half of the big blind.
                    // Up to 100, this may result in small blinds that are greater than the smallest chip value - Tough!!

                    int anteAmount = -1;
                    if (Antes == true)
                    {
                        if (BigBlindAnte == true)
                        {
                            // Players same total chips on ante levels if bigblind is the ante.
                            anteAmount = bigBlindAmount;
                        }
                        else
                        {
                            // Players should bet out this total chips on ante levels (divide by 3.25).
                            double anteCall = smallBlindAmount / 3.25;
                            anteAmount = GetNearestChipAmountRounded(anteCall);
                        }
                    }

                    priorSmallBlindAmount = smallBlindAmount;
                    priorBigBlindAmount = bigBlindAmount;

                    // When antes start, the level is added once more before it with a zero ante,
                    // so players see the same blinds without antes first.
                    if (anteAmount > 0 && chipflag == false)
                    {
                        var levelNmbr0 = new XBlind(schedule, iter, smallBlindAmount,
                            bigBlindAmount == 2 * smallBlindAmount ? -1 : bigBlindAmount, 0);
                        schedule.BlindList.Add(levelNmbr0);
                        chipflag = true;
                    }

                    var levelNmbr = new XBlind(schedule, iter, smallBlindAmount,
                        bigBlindAmount == 2 * smallBlindAmount ? -1 : bigBlindAmount, anteAmount);
                    schedule.BlindList.Add(levelNmbr);

                    // Always break after the first straight-up all-in level.
                    if (totalChips < bigBlindAmount + smallBlindAmount)
                        break;
                }

                if (schedule.BlindsCount > 0)
                    schedule.GetBlind(1).LevelLength = LevelLength;

                // Update the blind schedule name stuff. (Now).
                SetScheduleInfo(schedule);

                // Renumbering is needed because an inserted ante-free level shares its iteration
                // number with the next level.
                schedule.renumberLevels();
                return schedule;
            }
            catch (Exception ex)
            {
                // Any failure returns null and puts the details in ErrorMessage instead of
                // throwing.
                ErrorMessage = "Internal error during schedule generation: " + ex.ToString();
                return null;
            }
        }

        private int GetNearestValidBlindAmount(int amount)
        {
            // Rounds a recognised blind amount up to a multiple of the smallest chip, e.g. 60 with
            // 25-value chips becomes 75.
            return (int)Math.Ceiling((double)XBlindLists.GetNearestBlindAmount(amount) / SmallestChip) * SmallestChip;
        }
        private int GetNearestChipAmount(int amount)
        {
            // Get the nearest blind amount based on the smallest chip size.
            // Has a minimum return value of the smallest chip.
            return (int)Math.Max(SmallestChip, Math.Round((double)amount / SmallestChip) * SmallestChip);
        }
        private int GetNearestChipAmountLower(int amount)
        {
            // Get the nearest lower blind amount based on the smallest chip size.
            return (int)Math.Floor((double)amount / SmallestChip) * SmallestChip;
        }
        private int GetNearestChipAmountRounded(double amount)
        {
            // Below 100, amounts round down to a chip multiple, and may be 0; a zero ante then
            // counts as no ante at the level.
            if (amount < 100)
                return GetNearestChipAmountLower((int)amount);

            string strAmount = ((int)amount).ToString();
            int cnt = strAmount.Length;

            int glim = (int)Math.Pow(10, cnt - 1);
            // Rounds to the leading digit, dividing by glim - 1 rather than glim; e.g. 307.7 / 99
            // gives 3, so 300. The result is capped at five times glim, e.g. 500 for three-digit
            // amounts.
            int ans = ((int)Math.Round(amount / (glim - 1))) * glim;
            int tlim = glim * 5;
            if (ans > tlim)
                ans = tlim;

            return ans;
        }

        private void SetScheduleInfo(XBlindSchedule schedule)
        {
            // Name should be something short, listing specifics welcome.
            // For example: "10 players, 4 hours, 25-min levels".
            string strlen = (OverrideTournamentLengthMins > 0 && OverrideTournamentLengthMins % 60 > 0)
                ? $"{OverrideTournamentLengthMins} mins, " : $"{TournamentLength} hours, ";
            string name = NumberOfPlayers + " players, " + StartingChipStack + " chips, " + strlen + LevelLength + "-minute levels" + (Antes == true ? ", with antes" : "");

            // Description should be 1-2 sentences, listing the important considerations.
            // For example: A 25-level blinds schedule for 10 players, targetting 4 hours of 25-minute blind levels starting with 3000 chips.
            strlen = (OverrideTournamentLengthMins > 0 && OverrideTournamentLengthMins % 60 > 0)
                ? $"{OverrideTournamentLengthMins} minutes of "
                : (TournamentLength == 1 ? $"{TournamentLength} hour of " : $"{TournamentLength} hours of ");
            string desc = "A blinds schedule for " + NumberOfPlayers + " players starting with a " + StartingChipStack + " chip stack, aiming to play " + strlen +
                LevelLength + "-minute blind levels " + (Antes ? "with antes." : "without antes.");

            schedule.Name = name;
            schedule.Description = desc;
        }
    }
}
