/*
 * Builds the app's built-in blind schedules, with one static factory per schedule that returns the
 * XBlindSchedule it has set up. Every factory follows the same order. It creates the schedule from
 * a name, a description and a starting stack, then fills the chip list and sets the chip
 * calculator. Next it appends levels with Add in non-decreasing blind order. Last come any options
 * for the whole schedule, such as big blind antes or payout settings. The generator model builds
 * its schedules through NewEmptySchedule, while these factories use NewInternalSchedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XLib;
using BrameVan.BlindsAreUp.Models.Chips;

namespace BrameVan.BlindsAreUp.Models
{
    public static class XPredefinedSchedules
    {
        /// <summary>
        /// Fifteen levels run from 25 to 3000, and the chip list reaches 5000, above the starting
        /// stack.
        /// </summary>
        public static XBlindSchedule scheduleSingleTableNoAntes()
        {
            // The last argument is the starting stack, and here it is the same 3000 the
            // description names.
            XBlindSchedule bs = XBlindSchedule.NewInternalSchedule("10 players, 4 Hours, 3000 chips", "A blinds schedule for 8 to 10 players starting with 3000 chips, aiming for 3 to 4 hours of 20 minute levels, without Antes.", 3000);

            // These are the chip values the calculator works from. The four values passed to
            // SetChipCalcSettings on the next line are 4, 2, 10, true, the set used by seven of
            // the nine factories that call it.
            bs.ChipList.AddDefaultChips(new int[] { 25, 100, 500, 1000, 5000 });
            bs.ChipCalc.SetChipCalcSettings(4, 2, 10, true);

            // Only this first Add passes a second value, 20, which matches the 20-minute levels in
            // the description. Every later call gives just the blind amount.
            bs.Add(25, 20);
            bs.Add(50);
            bs.Add(75);
            bs.Add(100);

            bs.Add(150);
            bs.Add(200);
            bs.Add(250);
            bs.Add(300);

            bs.Add(400);
            bs.Add(500);

            bs.Add(800);
            bs.Add(1000);
            bs.Add(1500);
            bs.Add(2000);

            bs.Add(3000);

            return bs;
        }

        /// <summary>
        /// The opening levels are the same as in the no-ante schedule. This one adds a 600 level
        /// and stops at 2000 instead of 3000, for fifteen levels in all.
        /// </summary>
        public static XBlindSchedule scheduleSingleTableBigBlindAntes()
        {
            XBlindSchedule bs = XBlindSchedule.NewInternalSchedule("10 players, 4 Hours, 3000 chips, Big Blind Antes", "A blinds schedule for 8 to 10 players starting with 3000 chips, aiming for 3 to 4 hours of 20 minute levels, with Big Blind Antes.", 3000);

            bs.ChipList.AddDefaultChips(new int[] { 25, 100, 500, 1000, 5000 });
            bs.ChipCalc.SetChipCalcSettings(4, 2, 10, true);
            
            bs.Add(25, 20);
            bs.Add(50);
            bs.Add(75);
            bs.Add(100);

            bs.Add(150);
            bs.Add(200);
            bs.Add(250);
            bs.Add(300);

            bs.Add(400);
            bs.Add(500);
            bs.Add(600);

            bs.Add(800);
            bs.Add(1000);
            bs.Add(1500);
            bs.Add(2000);

            // This runs after the last Add, so every level appended above is present when big
            // blind antes are applied.
            bs.SetAllLevelsToBigBlindAnte();

            return bs;
        }

        /// <summary>
        /// Uses a 5000-chip stack and 21 levels from 25 to 5000. The second and third values of Add
        /// change partway through to give the shorter levels and the break in the description.
        /// </summary>
        public static XBlindSchedule scheduleDecreasingLevelLengths()
        {
            XBlindSchedule bs = XBlindSchedule.NewInternalSchedule("Single Table, 4 Hours, Decreasing Level Lengths, Single Break", "A blinds schedule for 8 to 10 players starting with 5000 chips, decreasing level lengths, and a 15-minute break after two hours.", 5000);

            bs.ChipList.AddDefaultChips(new int[] { 25, 100, 500, 1000, 5000 });
            bs.ChipCalc.SetChipCalcSettings(4, 2, 10, true);

            // Six levels, from 25 up to 200, come before the call that passes 15 as its third
            // value. At the 20-minute length given here, that lines up with the description's
            // break after two hours.
            bs.Add(25, 20);
            bs.Add(50);
            bs.Add(75);
            bs.Add(100);
            
            bs.Add(150);
            // Passes -1 in the length position. The third value, 15, is the same as the 15-minute
            // break in the description.
            bs.Add(200, -1, 15);

            // From here the second value steps down: 15 at this level and 10 at the 600 level.
            // This is the decreasing pattern the schedule's name describes.
            bs.Add(250, 15);            
            bs.Add(300);
            bs.Add(400);
            bs.Add(500);

            bs.Add(600, 10);
            bs.Add(800);
            bs.Add(1000);
            bs.Add(1200);
            bs.Add(1500);

            bs.Add(2000);
            bs.Add(2500);
            bs.Add(3000);
            bs.Add(4000);
            bs.Add(5000);

            return bs;
        }

        /// <summary>
        /// Twelve levels run from 25 to 3000, and the first Add passes 10 for the description's
        /// 10-minute levels. The 5000 chip is left out of the chip list.
        /// </summary>
        public static XBlindSchedule schedule90MinuteTurboNoAntes()
        {
            XBlindSchedule bs = XBlindSchedule.NewInternalSchedule("90 Minute Turbo, 3000 chips", "A blinds schedule for 8 to 10 players starting with 3000 chips, aiming for 90 minutes of 10 minute levels, without Antes.", 3000);

            bs.ChipList.AddDefaultChips(new int[] { 25, 100, 500, 1000 });
            bs.ChipCalc.SetChipCalcSettings(4, 2, 10, true);

            bs.Add(25, 10);
            bs.Add(50);
            bs.Add(75);
            bs.Add(100);
            bs.Add(150);

            bs.Add(250);
            bs.Add(400);

            bs.Add(600);
            bs.Add(1000);
            bs.Add(1500);
            bs.Add(2000);
            bs.Add(3000);

            return bs;
        }

        /// <summary>
        /// Also twelve levels, but 200 and 300 stand in for 250, and the schedule ends at 2000
        /// rather than 3000. Big blind antes are then applied to all of them.
        /// </summary>
        public static XBlindSchedule schedule90MinuteTurboBigBlindAntes()
        {
            XBlindSchedule bs = XBlindSchedule.NewInternalSchedule("90 Minute Turbo, 3000 chips, Big Blind Antes", "A blinds schedule for 8 to 10 players starting with 3000 chips, aiming for 90 minutes of 10 minute levels, with Big Blind Antes.", 3000);

            bs.ChipList.AddDefaultChips(new int[] { 25, 100, 500, 1000 });
            bs.ChipCalc.SetChipCalcSettings(4, 2, 10, true);

            bs.Add(25, 10);
            bs.Add(50);
            bs.Add(75);
            bs.Add(100);
            bs.Add(150);

            bs.Add(200);
            bs.Add(300);

            bs.Add(400);
            bs.Add(600);
            bs.Add(1000);
            bs.Add(1500);
            bs.Add(2000);

            bs.SetAllLevelsToBigBlindAnte();

            return bs;
        }

        /// <summary>
        /// The chip list starts at 5 because the opening 10 and the 15 level cannot be made from 25
        /// chips. The calculator takes 3, 4, 10, true instead of the common set.
        /// </summary>
        public static XBlindSchedule scheduleLowStart1000()
        {
            XBlindSchedule bs = XBlindSchedule.NewInternalSchedule("Low Start, 10 players, 4 Hours, 1000 chips", "A blinds schedule for 8 to 10 players starting with 1000 chips, aiming for 3 to 4 hours of 20 minute levels, without Antes.", 1000);

            // The largest chip here is 500, half the 1000-chip starting stack.
            bs.ChipList.AddDefaultChips(new int[] { 5, 25, 100, 500 });
            bs.ChipCalc.SetChipCalcSettings(3, 4, 10, true);

            bs.Add(10, 20);
            bs.Add(15);
            bs.Add(20);
            bs.Add(25);

            bs.Add(50);
            bs.Add(75);
            bs.Add(100);

            bs.Add(150);
            bs.Add(200);
            bs.Add(300);
            bs.Add(400);
            bs.Add(500);

            bs.Add(600);
            bs.Add(800);
            bs.Add(1000);

            return bs;
        }

        /// <summary>
        /// Same low start as the 1000-chip version, with 15 levels up to 3000. It adds a 1000 chip
        /// to the list and passes 4, 4, 10, true to the calculator.
        /// </summary>
        public static XBlindSchedule scheduleLowStart3000()
        {
            XBlindSchedule bs = XBlindSchedule.NewInternalSchedule("Low Start, 10 players, 4 Hours, 3000 chips", "A blinds schedule for 8 to 10 players starting with 3000 chips, aiming for 3 to 4 hours of 20 minute levels, without Antes.", 3000);

            bs.ChipList.AddDefaultChips(new int[] { 5, 25, 100, 500, 1000 });
            bs.ChipCalc.SetChipCalcSettings(4, 4, 10, true);

            bs.Add(10, 20);
            bs.Add(15);
            bs.Add(25);

            bs.Add(50);
            bs.Add(100);

            bs.Add(150);
            bs.Add(200);
            bs.Add(300);

            bs.Add(400);
            bs.Add(500);

            bs.Add(800);
            bs.Add(1000);
            bs.Add(1500);
            bs.Add(2000);

            bs.Add(3000);

            return bs;
        }

        /// <summary>
        /// A 500-chip game with rebuys, currency formatting and a three-way payout, so it is the
        /// only factory here that sets up the payout calculator.
        /// </summary>
        public static XBlindSchedule scheduleMicroStakes()
        {
            XBlindSchedule bs = XBlindSchedule.NewInternalSchedule("Micro Stakes Game", "A Micro Stakes, single-table game, with rebuys and three prizes.", 500);

            // Rebuys are enabled here. RebuyAmount, set further down, is 5, the same as the
            // buy-in.
            bs.ChipStacks.RebuysAvailable = true;

            bs.ChipList.AddDefaultChips(new int[] { 10, 50 });
            // The 5, 25 and 100 chips are appended after the 10 and 50 defaults and fall between
            // them in value. SortChips is therefore called once all five are in the list.
            bs.ChipList.Add(new BrameVan.BlindsAreUp.Models.Chips.XChip(System.Drawing.Color.Red, 5, true));
            bs.ChipList.Add(new BrameVan.BlindsAreUp.Models.Chips.XChip(System.Drawing.Color.DarkGreen, 25, true));
            bs.ChipList.Add(new BrameVan.BlindsAreUp.Models.Chips.XChip(System.Drawing.Color.Black, 100, true));

            bs.ChipList.SortChips();
            bs.ChipCalc.SetChipCalcSettings(4, 2, 10, true);

            // Both chip-value formatting flags are turned on. QuickSetupAsync in the generator
            // sets the same two flags from its arguments.
            bs.FormatChipValuesAsCurrency = true;
            bs.FormatChipValuesAs100ths = true;

            bs.Add(5, 20);
            bs.Add(10);

            bs.Add(15);
            bs.Add(20);
            bs.Add(25);

            bs.Add(30);
            bs.Add(40);
            bs.Add(50);

            bs.Add(75);
            bs.Add(100);
            bs.Add(150);
            bs.Add(200);

            bs.Add(250);
            bs.Add(300);
            bs.Add(500);



            // InitPayCalc is called before any PayoutCalculatorModel member below is set.
            bs.InitPayCalc();

            bs.PayoutCalculatorModel.ShowTournamentView = true;
            bs.PayoutCalculatorModel.BuyinAmount = 5;
            bs.PayoutCalculatorModel.RebuyAmount = 5;
            bs.PayoutCalculatorModel.ShowBounties = false;
            bs.PayoutCalculatorModel.ShowExtras = false;

            bs.PayoutCalculatorModel.SetTableFeesFixedAmount(0);

            bs.PayoutCalculatorModel.FormatMoneyAmountsAsCurrency = true;

            // These three shares add up to 100, one for each of the three prizes in the
            // description. The int literals convert to XDecimal<DecimalParams1> as the list is
            // built.
            bs.PayoutCalculatorModel.SetPercentages(new List<XDecimal<DecimalParams1>> { 50, 30, 20 });

            bs.PayoutCalculatorModel.RoundToNearest = 5;
            bs.PayoutCalculatorModel.FirstPrizeIsLargest = true;

            return bs;
        }

        /// <summary>
        /// A deep-stack schedule: a 30000-chip stack, a first Add passing 60, and 46 Add calls
        /// running from 50 to 6000000. Rebuys are on and big blind antes are applied at the end.
        /// </summary>
        public static XBlindSchedule scheduleLongWithAntes()
        {
            XBlindSchedule bs = XBlindSchedule.NewInternalSchedule("10-day Main Event, Big Blind Antes", "A blinds schedule similar to a 10-day WSOP Texas Hold'em No-Limit Main Event.", 30000);

            bs.ChipStacks.RebuysAvailable = true;

            // Chips go up to 1000000 so that the late levels in the millions can still be made
            // from chips. The calculator takes 5, 2, 200, true.
            bs.ChipList.AddDefaultChips(new int[] { 25, 100, 500, 1000, 5000, 25000, 100000, 500000, 1000000 });

            bs.ChipCalc.SetChipCalcSettings(5, 2, 200, true);

            bs.Add(50, 60);
            bs.Add(100);
            bs.Add(150);
            bs.Add(150);

            bs.Add(200);
            bs.Add(250);
            bs.Add(300);
            bs.Add(400);
            bs.Add(500);
            bs.Add(600);
            bs.Add(800);
            bs.Add(1000);
            bs.Add(1300);
            bs.Add(1500);
            bs.Add(2000);

            bs.Add(3000);
            bs.Add(4000);
            bs.Add(5000);
            bs.Add(6000);
            bs.Add(8000);
            
            bs.Add(10000);
            bs.Add(13000);
            bs.Add(15000);

            bs.Add(20000);
            bs.Add(30000);

            bs.Add(40000);
            bs.Add(50000);
            bs.Add(60000);
            bs.Add(75000);
            bs.Add(100000);

            bs.Add(130000);
            bs.Add(150000);
            bs.Add(200000);
            bs.Add(250000);
            bs.Add(300000);

            bs.Add(400000);
            bs.Add(600000);
            bs.Add(750000);
            bs.Add(1000000);
            bs.Add(1200000);

            bs.Add(1500000);
            bs.Add(2000000);
            bs.Add(2500000);
            bs.Add(3000000);
            bs.Add(4000000);

            bs.Add(6000000);

            bs.SetAllLevelsToBigBlindAnte();

            return bs;
        }

        /// <summary>
        /// Each chip is built by hand, with a second colour and a Classic or Plaque style, instead
        /// of using AddDefaultChips. The list is then sorted.
        /// </summary>
        public static XBlindSchedule scheduleRedtooth()
        {
            XBlindSchedule bs = XBlindSchedule.NewInternalSchedule("Redtooth Poker", "Blinds schedule used by UK's Redtooth Poker League. Chips are Redtooth chip colours.", 2000);

            // The first of nine chips, from 25 to 100000. The three largest use the Plaque style.
            bs.ChipList.Add(new XChip(System.Drawing.Color.DarkGreen, System.Drawing.Color.Black, 25, true, XChipStyle.Classic));
            bs.ChipList.Add(new XChip(System.Drawing.Color.Crimson, System.Drawing.Color.Black, 100, true, XChipStyle.Classic));
            bs.ChipList.Add(new XChip(System.Drawing.Color.Gold, System.Drawing.Color.Black, 500, true, XChipStyle.Classic));
            bs.ChipList.Add(new XChip(System.Drawing.Color.White, System.Drawing.Color.Black, 1000, true, XChipStyle.Classic));
            bs.ChipList.Add(new XChip(System.Drawing.Color.Blue, System.Drawing.Color.Black, 5000, true, XChipStyle.Classic));
            bs.ChipList.Add(new XChip(System.Drawing.Color.Orange, System.Drawing.Color.Black, 10000, true, XChipStyle.Classic));
            bs.ChipList.Add(new XChip(System.Drawing.Color.Red, System.Drawing.Color.White, 20000, true, XChipStyle.Plaque));
            bs.ChipList.Add(new XChip(System.Drawing.Color.Green, System.Drawing.Color.White, 50000, true, XChipStyle.Plaque));
            bs.ChipList.Add(new XChip(System.Drawing.Color.Cyan, System.Drawing.Color.White, 100000, true, XChipStyle.Plaque));
            bs.ChipList.SortChips();

            bs.ChipCalc.SetChipCalcSettings(4, 2, 10, true);

            // Add-ons are turned on with a 1500-chip stack. Rebuys are not set in this factory.
            bs.ChipStacks.AddOnStackSize = 1500;
            bs.ChipStacks.AddOnsAvailable = true;

            bs.Add(25, 20);
            bs.Add(50);
            // As in the decreasing-length schedule, the break value sits in the third position
            // with -1 for the length. Later levels step down to 15 and then 10.
            bs.Add(100, -1, 15);

            bs.Add(200, 15);
            bs.Add(300);
            bs.Add(400);

            bs.Add(500, 10);
            bs.Add(600);
            bs.Add(800);
            bs.Add(1000);
            bs.Add(2000);

            bs.Add(3000);
            bs.Add(4000);
            bs.Add(5000);
            bs.Add(6000);

            return bs;
        }

        /// <summary>
        /// Starting stack 0, with no chip list or calculator settings. It adds one level with a
        /// blind amount of 0, so the schedule is never returned with zero levels.
        /// </summary>
        public static XBlindSchedule scheduleEmpty()
        {
            XBlindSchedule bs = XBlindSchedule.NewInternalSchedule("Empty Schedule", "An empty schedule, ready for creating a full blinds schedule from scratch.", 0);

            // This single 0 level is the only call made on the new schedule.
            bs.Add(0);

            return bs;
        }
    }
}
