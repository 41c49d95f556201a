/*
 * Holds the schedule generator's inputs as observable properties, saves them to app settings and
 * turns them into an XBlindSchedule. Property changes go through OnPropertyChanged, which restarts
 * a delayed save, and the constructor reads the saved values back. CalculateScheduleInternal
 * validates the inputs with CheckParameters. It then grows the big blind geometrically from a
 * first big blind to a target ending big blind, snapping each level to chip multiples and listed
 * blind amounts and skipping repeats. QuickSetupAsync sets every input at once, calculates on a
 * worker thread and then clears OverrideTournamentLengthMins, so an override lasts for a single
 * call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using XLib;

namespace BrameVan.BlindsAreUp.Models
{
    public class XScheduleGeneratorModel : XObject
    {
        /// <summary>
        /// This is created last in the constructor. Property sets made earlier find it null, so
        /// SaveStateDelayed does nothing for them.
        /// </summary>
        private XDelayedTask _delayedSaveState;

        /// <summary>
        /// Holds an exact length in minutes for one quick-setup run. TournamentLengthMins uses it
        /// only when it is larger than LevelLength, and QuickSetupAsync sets it back to 0
        /// afterwards.
        /// </summary>
        public int OverrideTournamentLengthMins = 0;
        /// <summary>
        /// Set on each CalculateScheduleInternal run. It is null after a successful build, or holds
        /// the validation or failure text that came with a null result.
        /// </summary>
        public string ErrorMessage = null;

        public XScheduleGeneratorModel()
        {
            // Defaults come first so that every property has a value before RestoreState runs.
            // RestoreState falls back to the same numbers for missing keys.
            ResetToDefaults();

            RestoreState();

            _delayedSaveState = new XDelayedTask(SaveState, 500, false, true);
        }

        public void ResetToDefaults()
        {
            NumberOfPlayers = 10;
            TournamentLength = 4;
            SmallestChip = 25;
            StartingChipStack = 3000;
            LevelLength = 20;
            OverrideFirstBigBlind = false;
            FirstBigBlind = 100;
            Antes = false;
            BigBlindAnte = true;
        }

        public int NumberOfPlayers { get { return GetInt(0); } set { Set(value); } }
        public int TournamentLength { get { return GetInt(0); } set { Set(value); } }
        public int SmallestChip { get { return GetInt(0); } set { Set(value); } }
        public int StartingChipStack  { get  { return GetInt(0); } set { Set(value); }  }
        public int LevelLength { get { return GetInt(0); } set { Set(value); } }
        public bool OverrideFirstBigBlind { get { return GetBool(false); } set { Set(value); } }
        public int FirstBigBlind { get { return GetInt(0); } set { Set(value); } }
        public bool Antes { get { return GetBool(false); } set { Set(value); } }
        public bool BigBlindAnte { get { return GetBool(false); } set { Set(value); } }

        public XBlindSchedule CalculateSchedule()
        {
            return CalculateScheduleInternal();
        }

        /// <summary>
        /// Returns the message of the first rule that fails, or null when all of them pass.
        /// FirstBigBlind and the ante flags are not checked here.
        /// </summary>
        public string CheckParameters()
        {
            // Check user input, and return error message if needed

            if (NumberOfPlayers < 2) { return "Number of Players must be at least 2."; }
            if (TournamentLength < 1) { return "Game Length must be at least 1 hour."; }
            if (SmallestChip < 1) { return "Smallest Chip value must be at least 1."; }
            if (StartingChipStack < SmallestChip) { return "Starting Chip Stack must be at least the size of the Smallest Chip."; }
            // 2 * 60 caps a level at two hours, which is 120 minutes.
            if (LevelLength < 1 || LevelLength > 2 * 60) { return "Level Length must be from 1 to " + (2 * 60).ToString() + "."; }

            return null;
        }

        /// <summary>
        /// Uses integer division: 240 minutes of 20-minute levels gives 12, and 90 minutes gives 4.
        /// LevelLength must not be zero, and CalculateScheduleInternal validates it before reading
        /// this.
        /// </summary>
        public int TargetNumberOfLevels
        {
            get
            {
                // target to get to an all-in situation with two players, with average play.
                return TournamentLengthMins / LevelLength;
            }
        }

        int TournamentLengthMins
        {
            get
            {
                // An override of 90 with 10-minute levels gives 90. An override of 0, or one not
                // above LevelLength, falls back to whole hours, such as 4 * 60 = 240.
                if(OverrideTournamentLengthMins > LevelLength)
                {
                    return OverrideTournamentLengthMins;
                }

                return TournamentLength * 60;
            }
        }

        public Task<XBlindSchedule> QuickSetupAsync(int numPlayers, int tourneyLengthMins, int smallestChip, int startingStack, int levelLengthMins, bool antes, bool bigblindAntes, bool formatChipValuesAsCurrency, bool formatChipValuesAs100ths)
        {
            // Runs on a thread-pool thread. The property assignments are passed to
            // RunOnUIThreadAndWait, and the calculation follows on the worker thread.
            return Task.Run(() =>
            {
                RunOnUIThreadAndWait(() =>
                {
                    NumberOfPlayers = numPlayers;

                    // TournamentLength holds only whole hours, so 90 minutes rounds up to 2 while
                    // 120 gives exactly 2. The exact minutes are kept in
                    // OverrideTournamentLengthMins.
                    if (tourneyLengthMins % 60 > 0)
                    {
                        TournamentLength = (int)Math.Ceiling(tourneyLengthMins / 60.0F);
                    }
                    else
                    {
                        TournamentLength = (int)Math.Round((tourneyLengthMins / 60.0F), 0);
                    }

                    OverrideTournamentLengthMins = tourneyLengthMins;
                    SmallestChip = smallestChip;
                    StartingChipStack = startingStack;
                    LevelLength = levelLengthMins;
                    OverrideFirstBigBlind = false;
                    // OverrideFirstBigBlind is false, so the calculation ignores this value and
                    // uses SmallestChip * 2 instead.
                    FirstBigBlind = smallestChip * 2;
                    Antes = antes;
                    BigBlindAnte = bigblindAntes;
                });

                try
                {
                    // When validation fails, CalculateSchedule returns null and the next line
                    // throws. The catch then logs the exception and returns null, and ErrorMessage
                    // still holds the reason.
                    XBlindSchedule bs = CalculateSchedule();
                    bs.FormatChipValuesAsCurrency = formatChipValuesAsCurrency;
                    bs.FormatChipValuesAs100ths = formatChipValuesAs100ths;

                    bs.ChipStacks.StartingStackSize = startingStack;

                    bs.ChipStacks.RebuysAvailable = false;
                    bs.ChipStacks.RebuyStackSize = startingStack;

                    bs.ChipStacks.AddOnsAvailable = false;
                    bs.ChipStacks.AddOnStackSize = startingStack;

                    bs.ChipStacks.EarlyBirdsAvailable = false;
                    bs.ChipStacks.EarlyBirdChips = 1000;

                    // 90 minutes gives "90 mins" and 240 gives "4 hours". This Name replaces the
                    // one SetScheduleInfo set during CalculateSchedule.
                    string len = tourneyLengthMins > 0 && tourneyLengthMins % 60 != 0 ? $"{tourneyLengthMins} mins" : $"{TournamentLength} hours";

                    string s = $"{bs.FormatChipValue(startingStack)} chips, {len}, {levelLengthMins}-min levels";
                    if(antes)
                    {
                        s += bigblindAntes ? ", big blind antes" : ", antes";
                    }
                    bs.Name = s;
                    bs.Description = "Schedule generated by Quick Setup.";
                    return bs;
                }
                catch (Exception ex)
                {
                    XLog.Error(ex);
                    return null;
                }
                finally
                {
                    // Runs after the schedule and its SetScheduleInfo name were built with the
                    // override. It also runs when that build throws.
                    OverrideTournamentLengthMins = 0;
                }
            });
        }

        protected override void OnPropertyChanged(string propname)
        {
            base.OnPropertyChanged(propname);
            // Each property change restarts the delayed save instead of writing settings straight
            // away.
            SaveStateDelayed();
        }

        void SaveStateDelayed()
        {
            // The null-conditional is needed because this runs during construction, before the
            // task exists.
            _delayedSaveState?.Start();
        }

        void SaveState()
        {
            // The keys carry the Gen prefix and are the same ones RestoreState reads.
            ISettings settings = XPlatform.AppSettings(true);

            settings.SetInt("GenStartingChipStack", StartingChipStack);
            settings.SetInt("GenNumberOfPlayers", NumberOfPlayers);
            settings.SetInt("GenTournamentLength", TournamentLength);
            settings.SetInt("GenSmallestChip", SmallestChip);
            settings.SetInt("GenLevelLength", LevelLength);

            settings.SetBoolean("GenOverrideFirstBigBlind", OverrideFirstBigBlind);
            settings.SetInt("GenFirstBigBlind", FirstBigBlind);

            settings.SetBoolean("GenAntes", Antes);
            settings.SetBoolean("GenBigBlindAnte", BigBlindAnte);
        }

        void RestoreState()
        {
            ISettings settings = XPlatform.AppSettings(true);

            StartingChipStack = settings.GetInt("GenStartingChipStack", 3000);
            NumberOfPlayers = settings.GetInt("GenNumberOfPlayers", 10);
            TournamentLength = settings.GetInt("GenTournamentLength", 4);
            SmallestChip = settings.GetInt("GenSmallestChip", 25);
            LevelLength = settings.GetInt("GenLevelLength", 20);
            OverrideFirstBigBlind = settings.GetBoolean("GenOverrideFirstBigBlind", false);
            FirstBigBlind = settings.GetInt("GenFirstBigBlind", 100);
            Antes = settings.GetBoolean("GenAntes", false);
            BigBlindAnte = settings.GetBoolean("GenBigBlindAnte", true);

            // A stored -1 is replaced with twice the SmallestChip just restored above.
            // CalculateScheduleInternal also ignores -1 when it picks the first big blind.
            if (FirstBigBlind == -1)
            {
                FirstBigBlind = SmallestChip * 2;
            }
        }

        XBlindSchedule CalculateScheduleInternal()
        {
            // Used only by the SB == 80 case below, where it puts the cutoff at 125 + 30 = 155.
            int cAntesAsBigBlind = 125;

            try
            {
                XBlindSchedule schedule = XBlindSchedule.NewEmptySchedule();

                ErrorMessage = CheckParameters();
                if (ErrorMessage != null) return null;

                // With the defaults, 3000 chips times 10 players gives 30000 chips in play.
                // tLevels is then 12 and FirstBB is 25 * 2 = 50.
                int totalChips = StartingChipStack * NumberOfPlayers;
                int tLevels = TargetNumberOfLevels;
                // A manual first big blind is snapped to a chip multiple. Without an override, or
                // when the value is -1, twice the smallest chip is used.
                int FirstBB = (OverrideFirstBigBlind && FirstBigBlind != -1) ? GetNearestChipAmount(FirstBigBlind) : SmallestChip * 2;

                double antesMod = Antes ? (BigBlindAnte ? 1.5 : 1.25) : 1; // antes mean more chips come into play, so schedule moves faster.
  
                
                
                // The defaults give 30000 / 10 = 3000. With regular antes this becomes 2400
                // (dividing by 1.25), and with big blind antes 2000 (dividing by 1.5).
                int endingBigBlinds = (int)(((totalChips / 10) / antesMod));  // our target ending big blind amount: reaching an all-in during a heads-up duel.
                if (endingBigBlinds > 100000000) { endingBigBlinds = 100000000; }
                if (endingBigBlinds < 1) { ErrorMessage = "Starting chip stack is too small."; return null; }
                                                                              
                // This is the growth factor per level that takes FirstBB to endingBigBlinds in
                // tLevels steps. For the defaults, (3000 / 50)^(1/12) is about 1.41.
                double multiplier = Math.Pow(endingBigBlinds / (double)FirstBB, 1 / (double)tLevels);

                int prevSB = 0;
                int prevBB = 0;

                // 20-minute levels add 60 / 20 = 3 levels, 60-minute levels add 1, and levels of
                // 15 minutes or less add the cap of 4. The defaults give 12 + 3 = 15 levels.
                int bonusLevels = Math.Min(4, (int)(60.0 / (LevelLength))); // add bonus levels to end.
                int numLevels = tLevels + bonusLevels;

                if(Antes)
                {
                    // Antes take one level off the count. With regular antes, the no-ante lead-in
                    // level added in the loop can put one back.
                    numLevels--;
                }

                // This starts true for big blind antes, so the no-ante lead-in is added only for
                // regular antes. The loop then sets it once that lead-in exists, so it happens a
                // single time.
                bool hasBBAntes = false;
                if(BigBlindAnte)
                { 
                    hasBBAntes = true; 
                }

                // create the levels.

                for (int n = 1; n <= numLevels; n++)
                {
                    // calculate nearest valid blind amount, rounded to nearest "good option".

                    int blind = (int)(FirstBB * Math.Pow(multiplier, n - 1));
                    int SB;
                    int BB;

                    if (blind >= 100000000)
                    {
                        SB = 50000000;
                        BB = 100000000;
                    }
                    else
                    {
                        // Here BB briefly holds half of the nearest listed blind amount, which is
                        // a small-blind target. That target is then snapped to a chip multiple to
                        // become SB.
                        BB = XBlindLists.GetNearestBlindAmount(blind) / 2;
                        SB = GetNearestChipAmount(BB);

                        if (SB == 70)
                        {
                            SB = (blind < 140) ? 50 : 75;
                        }

                        if (SB == 80)
                        {
                            SB = (blind <= cAntesAsBigBlind + 30) ? 75 : 80;
                        }

                        // 125 drops to 100 only when the target is below 250 and the previous SB
                        // was not already 100, which would repeat it. Otherwise 125 becomes 150.
                        if (SB == 125)
                        {
                            SB = (blind < 250 && prevSB != 100) ? 100 : 150;
                        }

                        if (SB == 700)
                        {
                            SB = (blind < 1400) ? 600 : 800;
                        }

                        if (SB == 1400)
                        {
                            SB = 1500;
                        }

                        // BB is recomputed as exactly twice the adjusted SB.
                        BB = 2 * SB;

                        // avoid duplicated blind levels.

                        if (SB <= prevSB)
                        {
                            // The step is skipped only on level 2 after an overridden first big
                            // blind with a different BB, because the two levels still differ then.
                            // In every other case SB moves on from prevSB through
                            // GetNextBlindAmount.
                            if(!OverrideFirstBigBlind || n != 2 || BB == prevBB)
                            {
                                // The result rounds up to a chip multiple, and 125, 175 and 275
                                // are then moved up to 150, 200 and 300.
                                SB = GetNearestValidBlindAmount(XBlindLists.GetNextBlindAmount(prevSB));
                                if (SB == 125)
                                {
                                    SB = 150;
                                }
                                if (SB == 175)
                                {
                                    SB = 200;
                                }
                                if(SB == 275)
                                {
                                    SB = 300;
                                }

                                BB = 2 * SB;
                            }
                        }

                        if(OverrideFirstBigBlind && n == 1)
                        {
                            // Level 1 keeps its computed SB but takes the manual big blind, so BB
                            // can differ from 2 * SB here.
                            BB = GetNearestChipAmount(FirstBB);
                        }
                    }

                    int antes = -1;

                    if (Antes)
                    {
                        if(BigBlindAnte)
                        {
                            antes = BB;
                        }
                        else
                        {
                            // Regular antes are about SB / 3.25. SB 100 gives 30.77, which rounds
                            // down to 25 with 25 chips, and SB 50 gives 15.38, which rounds down
                            // to 0, so no lead-in level is added for it.
                            double tplus = (SB / 3.25);
                            antes = GetNearestChipAmountRounded(tplus);
                        }
                    }

                    prevSB = SB;
                    prevBB = BB;

                    // the first level with regular antes is preceded by the same level without antes.

                    if (antes > 0 && !hasBBAntes)
                    {
                        // Uses the same blinds with antes 0 and shares level number n with the
                        // ante level after it, and renumberLevels runs after the loop. BB is
                        // passed only when it is not exactly 2 * SB; otherwise -1 goes in its
                        // place.
                        schedule.BlindList.Add(
                            new XBlind(schedule, n, SB, (BB == 2 * SB) ? -1 : BB, 0));

                        hasBBAntes = true;
                    }
                     
                    // add the normal level, with normal blinds and optional Antes.

                    schedule.BlindList.Add(
                        new XBlind(schedule, n, SB, (BB == 2 * SB) ? -1 : BB, antes));

                    // Stops once a level's blinds are more than all the chips in play. With 30000
                    // chips, a 15000/30000 level is added and then ends the loop.
                    if (totalChips < BB + SB)
                    {
                        break; // we have reached a position where we have only one player left so we can exit the Tournament here.
                    }
                }

                // set the level length.

                if (schedule.BlindsCount > 0)
                {
                    // Only level 1 gets LevelLength here.
                    schedule.GetBlind(1).LevelLength = LevelLength;
                }

                // setup schedule name & description.

                SetScheduleInfo(schedule);

                // Called after every level is added, including lead-in levels that share a number
                // with the next level.
                schedule.renumberLevels();

                return schedule;
            }
            catch (Exception ex)
            {
                // The full exception text goes into ErrorMessage, and the caller receives null.
                ErrorMessage = "Internal error during schedule generation: " + ex.ToString();
                return null;
            }
        }

        int GetNearestValidBlindAmount(int i)
        {
            // Always rounds up to a SmallestChip multiple. With 25 chips, a listed amount of 130
            // gives ceil(5.2) * 25 = 150.
            return (int)Math.Ceiling(XBlindLists.GetNearestBlindAmount(i) / (double)SmallestChip) * SmallestChip;
        }

        int GetNearestChipAmount(int i)
        {
            // Gives the nearest SmallestChip multiple, never below SmallestChip: with 25 chips, 60
            // gives 50 and 10 gives 25. Math.Round sends halves to the even value, so with 10
            // chips 25 gives 20 and 35 gives 40.
            return (int)Math.Max(SmallestChip, Math.Round((i / (double)SmallestChip))* SmallestChip);
        }

        int GetNearestChipAmountLower(int i)
        {
            // Rounds down, and returns 0 when i is below SmallestChip.
            return ((int)Math.Floor(i / (double)SmallestChip)) * SmallestChip;
        }

        int GetNearestChipAmountRounded(double d)
        {
            // Below 100 the value is floored to a chip multiple. From 100 up it is divided by
            // divide - 1, rounded and capped at 5 * divide. So 123.08 gives round(1.24) * 100 =
            // 100, and 615.38 (SB 2000) gives 600, capped to 500.
            if (d < 100)
            {
                return GetNearestChipAmountLower((int)d);
            }

            string snum = ((int)d).ToString();
            int digits = snum.Length;
            int divide = ((int)Math.Pow(10, digits - 1));

            int n = (int)(Math.Round(d / (divide - 1))) * divide;

            int max = divide * 5;

            if(n > max)
            {
                n = max;
            }

            return n;

        }

        void SetScheduleInfo(XBlindSchedule schedule)
        {
            // With no override, or an override of whole hours, the length is shown in hours. An
            // override of 90 gives "90 mins, ".
            string len = (OverrideTournamentLengthMins > 0 && OverrideTournamentLengthMins % 60 > 0) ?
                    $"{OverrideTournamentLengthMins} mins, " : $"{TournamentLength} hours, ";

            // The Name uses the raw StartingChipStack number. QuickSetupAsync replaces it
            // afterwards with a formatted one.
            string s = NumberOfPlayers.ToString() + " players, " +
                    StartingChipStack.ToString() +
                    " chips, " +
                    len +
                    LevelLength.ToString() +
                    "-minute levels" + (Antes ? ", with antes" : "");

            // The description wording is "90 minutes of " for an override, "1 hour of " in the
            // singular, or "4 hours of ".
            if (OverrideTournamentLengthMins > 0 && OverrideTournamentLengthMins % 60 > 0) {
                len = $"{OverrideTournamentLengthMins} minutes of ";
            } else if (TournamentLength == 1) {
                len = $"{TournamentLength} hour of ";
            } else {
                len = $"{TournamentLength} hours of ";
            }

            string d = "A blinds schedule for " + NumberOfPlayers.ToString() + " players starting with a " +
                    StartingChipStack.ToString() +
                    " chip stack, aiming to play " +
                    len +
                    LevelLength.ToString() +
                    "-minute blind levels " +
                    (Antes ? "with antes." : "without antes.");

            schedule.Name = s;
            schedule.Description = d;
        }
    }
}
