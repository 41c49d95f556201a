/*
 * Converts a tournament blind schedule to and from a comma-separated text layout, and applies a
 * parsed schedule to the live model. ScheduleToText writes "#" comment lines and keyword-led rows
 * in sections, each gated by a SettingsSelection flag. ScheduleFromText takes lines already split
 * into fields and dispatches each row on its first field to a Read* helper. The helpers clamp
 * values, create sub-objects such as chip stacks or the payout model on first use, and report
 * problems through a callback, prefixed by LineError with the static _lineNum counter.
 * LoadSettings then copies the selected parts of such a parsed schedule into an XBlindsModel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.Models.Prizes;
using BrameVan.BlindsAreUp.Models.SaveLoad;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Models;

public static class ScheduleOps
{
    /// <summary>
    /// When true, the timestamp written into the header is DateTime.MinValue instead of the current
    /// time, so repeated exports of the same schedule give identical text.
    /// </summary>
    public static bool TestMode;

    /// <summary>
    /// Builds the text section by section, ending every row with CRLF. A null selection writes
    /// every section, because each check uses "?? true". Chip Calc is written only when both chip
    /// stacks and the chip list are selected. Seating is written only for a schedule that is not
    /// the current one, and model settings only when the selection is a SettingsSelectionExport.
    /// </summary>
    public static string ScheduleToText(
        XBlindSchedule schedIn,
        SettingsSelection? selection = null)
    {
        var sched = schedIn;

        var sb = new StringBuilder();
        // Whether this is the current schedule changes four outputs: the EarlyBirds and AutoPrize
        // rows, filtering of hidden chips, and omission of the Seating section.
        var isCurrentSched = sched.IsCurrentSchedule;
        var now = TestMode ? DateTime.MinValue : DateTime.Now;
        var timeZone = TimeZoneInfo.Local;

        sb.Append($"# BlindsAreUp! v{XPlatform.Application.AppVersion}\r\n");
        // Header rows start with "#", which ScheduleFromText skips, so this human-readable date
        // and time zone text never has to parse.
        sb.Append($"# {XUtils.ToLongDateStringWithDayOfWeek(now)}, {now.ToLongTimeString()}, {(now.IsDaylightSavingTime() ? timeZone.DaylightName : timeZone.StandardName)}\r\n");
        // The Created row carries a machine-readable timestamp, but the reader matches the keyword
        // and ignores its value.
        sb.Append($"Created,{XUtils.ToIsoDateTimeOffset(now)}\r\n");


        // "selection?.X ?? true" means a null selection counts as selected; the same pattern gates
        // every section below.
        if (selection?.TournamentInfoSelected ?? true)
        {

            // Tournament Info

            sb.Append("# Tournament Info");
            sb.Append("\r\n");
            // Embedded double quotes are doubled and the whole value is wrapped in quotes, the
            // usual CSV escaping, so commas and quotes survive; for example He said "hi" is
            // written as "He said ""hi""".
            var name = sched.Name.Replace("\"", "\"\"");
            sb.Append($"Name,");
            sb.Append("\"" + name + "\"");
            sb.Append("\r\n");
            var description = sched.Description.Replace("\"", "\"\"");
            sb.Append("Description,");
            sb.Append("\"" + description + "\"");
            sb.Append("\r\n");
        }

        if (selection?.BlindsScheduleSelected ?? true)
        {

            // Blinds Schedule

            sb.Append("# Blinds Schedule");
            sb.Append("\r\n");
            // The column header is a "#" comment; the reader also skips a row whose first field is
            // literally SmallBlindOrBreak.
            sb.Append("# SmallBlindOrBreak,BigBlind,Ante,LevelLength,Title,Message,Flags");
            sb.Append("\r\n");

            // Each level becomes one numeric row, optionally followed by a Break row; on load a
            // Break row attaches to the level row read just before it, so this order must be kept.
            foreach (var b in sched.BlindList)
            {
                // The small blind is written as a raw integer, while a big blind or ante of -1
                // becomes an empty column and an ante of -2 becomes "bb"; a level might be written
                // as 100,200,bb,15,... with 15 meaning minutes.
                sb.AppendFormat(
                    "{0},{1},{2},{3}",
                    b.SmallBlind,
                    FormatBlindValue(b.BigBlind),
                    FormatAnteValue(b.Ante),
                    FormatMinutesOrSeconds(b.LevelLength)
                    );

                // An untitled level leaves the Title column empty, and ReadBlind only sets a title
                // from a non-empty column, so the round trip keeps it untitled.
                sb.Append(',');
                if (b.HasLevelTitle)
                {
                    sb.Append(XCsvFile.ToCsvFieldString(b.LevelTitle));
                }


                sb.Append(',');
                if (b.SetLevelMessage)
                {
                    // A message that is set but blank is written as a lone "-" so its column is
                    // non-empty; an unset message leaves the column empty, and ReadBlind ignores
                    // empty columns.
                    if (string.IsNullOrWhiteSpace(b.LevelMessage))
                    {
                        sb.Append("-");
                    }
                    else
                    {
                        sb.Append(XCsvFile.ToCsvFieldString(b.LevelMessage));
                    }
                }
                // This comma closes the Message column and leaves the Flags column empty; only
                // Break rows carry flags.
                sb.Append(',');
                sb.Append("\r\n");

                if (b.HasBreak)
                {
                    // The two empty columns put the break length at index 3, the column ReadBreak
                    // reads first, matching the position of LevelLength in a level row.
                    sb.AppendFormat(
                        "Break,,,{0}",
                        FormatMinutesOrSeconds(b.BreakLength)
                        );



                    sb.Append(',');
                    if (b.HasBreakTitle)
                    {
                        sb.Append(XCsvFile.ToCsvFieldString(b.BreakTitle));
                    }

                    sb.Append(',');
                    if (b.SetBreakMessage)
                    {
                        if (string.IsNullOrWhiteSpace(b.BreakMessage))
                        {
                            sb.Append("-");
                        }
                        else
                        {
                            sb.Append(XCsvFile.ToCsvFieldString(b.BreakMessage));
                        }
                    }
                    sb.Append(',');

                    // Flags go into the seventh column, index 6, which ReadBreak passes to
                    // LoadFlags.
                    sb.Append(b.FlagsAsString);

                    sb.Append("\r\n");
                }
            }
        }

        if (selection?.ChipStacksSelected ?? true)
        {

            // Chip Stacks

            sb.Append("# Chip Stacks");
            sb.Append("\r\n");
            // Without chip stacks only the section header is written, so on load the schedule
            // keeps whatever InitChipStacks would default to if another row creates them.
            if (sched.HasChipStacks)
            {
                // StartingStackSize

                sb.Append($"StartingStackSize,{sched.ChipStacks.StartingStackSize}");
                sb.Append("\r\n");

                // Rebuys

                sb.Append($"Rebuys,{sched.ChipStacks.RebuysAvailable},{sched.ChipStacks.RebuyStackSize},{sched.ChipStacks.RebuysMaxPerPlayer}");
                sb.Append("\r\n");

                // AddOns

                sb.Append($"AddOns,{sched.ChipStacks.AddOnsAvailable},{sched.ChipStacks.AddOnStackSize}");
                sb.Append("\r\n");

                // EarlyBirds - Only save for the current schedule or when having the feature

                if (isCurrentSched || AppConfig.UserHasFeatureEarlyBirds)
                {
                    sb.Append($"EarlyBirds,{sched.ChipStacks.EarlyBirdsAvailable},{sched.ChipStacks.EarlyBirdChips},{sched.ChipStacks.EarlyBirdAutoAdd}");
                    sb.Append("\r\n");
                }
            }

            // When chip stacks are selected but the chip list is not, the two chip format flags
            // are written here, so they are still saved without also being written in the Chip Set
            // section.
            if (!(selection?.ChipListSelected ?? true))
            {
                // Not sure this should even get saved here, but leaving it because saved files may already have it

                sb.Append($"FormatChipValuesAsCurrency,{sched.FormatChipValuesAsCurrency}\r\n");
                sb.Append($"FormatChipValuesAs100ths,{sched.FormatChipValuesAs100ths}\r\n");
            }
        }

        // Chip Set

        if (selection?.ChipListSelected ?? true)
        {
            sb.Append("# Chip Set");
            sb.Append("\r\n");
            if (sched.HasChipList)
            {
                foreach (XChip c in sched.ChipList)
                {
                    // For the current schedule, chips with ShowChip off are left out; any other
                    // schedule keeps every chip together with its ShowChip flag.
                    if (c.ShowChip || !isCurrentSched)
                    {
                        // Colors are written as signed 32-bit ARGB integers from ToArgb, which
                        // ReadChip turns back with Color.FromArgb; the style is written as its
                        // enum name.
                        sb.Append($"Chip,{c.ShowChip},{c.ChipValue},{c.ChipColor.ToArgb()},{c.ChipStripeColor.ToArgb()},{c.ChipStyle}");
                        sb.Append("\r\n");
                    }
                }

                sb.Append($"FormatChipValuesAsCurrency,{sched.FormatChipValuesAsCurrency}\r\n");
                sb.Append($"FormatChipValuesAs100ths,{sched.FormatChipValuesAs100ths}\r\n");
            }
        }

        // Chip Calc

        if ((selection?.ChipStacksSelected ?? true) 
            && (selection?.ChipListSelected ?? true))
        {
            sb.Append("# Chip Calc");
            sb.Append("\r\n");
            if (sched.HasChipCalc)
            {
                // Chip Calc rows are only meaningful with both stacks and list present, matching
                // LoadSettings, which copies the calculator only when both were copied.
                var c = sched.ChipCalc;
                sb.Append($"ChipCalc,{c.PlayerCount},{c.IncludeColorUpChips}");
                sb.Append("\r\n");
                // Exactly one of ChipCalcAuto or ChipCalcManual follows ChipCalc, and the reader
                // sets AutoCalcStartingStack from whichever keyword it finds.
                if (c.AutoCalcStartingStack)
                {
                    sb.Append($"ChipCalcAuto,{c.NumberOfChipValuesToUse},{c.ChipCountWeight}");
                    sb.Append("\r\n");
                }
                else
                {
                    // Manual counts are written only when a chip list exists, because
                    // ReadChipCalcManual rejects the row unless Chip rows were read before it.
                    if (sched.HasChipList)
                    {
                        // Update counts to match list, in case some chips have flagged off ShowChip.
                        // Only do this on saving.
                        c.UpdateChipCountsForChipList(sched.ChipList);

                        sb.Append($"ChipCalcManual");
                        // Every slot of the counts array is written, trailing zeros included; on
                        // load the counts are matched by position to the selected chips, up to 12
                        // slots.
                        for (var i = 0; i < c.StartingStackChipCounts.Length; i++)
                        {
                            sb.Append(',');
                            sb.Append(c.StartingStackChipCounts[i]);
                        }
                        sb.Append("\r\n");
                    }
                }
            }
        }

        // Money and Prizes

        if (selection?.MoneyAndPrizesSelected ?? true)
        {
            sb.Append("# Money and Prizes");
            sb.Append("\r\n");
            if (sched.HasPayCalc)
            {
                var p = sched.PayoutCalculatorModel;
                var rebuys = sched.ChipStacks;

                // The first value is the negation of ShowTournamentView, and ReadMoneySimple
                // negates it back; amounts use invariant formatting so the decimal point does not
                // depend on locale.
                sb.Append($"MoneySimple,{!p.ShowTournamentView},{p.SimplePrizePoolAmount.ToInvariantString()}\r\n");
                sb.Append($"MoneyBuyin,{p.BuyinAmount.ToInvariantString()}\r\n");
                // The rebuy and add-on availability columns come from ChipStacks, and the Money
                // readers write them back there, not to the payout model.
                sb.Append($"MoneyRebuys,{rebuys.RebuysAvailable},{p.RebuyAmount.ToInvariantString()},{p.RebuysAddKnockouts}\r\n");
                sb.Append($"MoneyAddOns,{rebuys.AddOnsAvailable},{p.AddOnAmount.ToInvariantString()}\r\n");
                sb.Append($"MoneyBounties,{p.ShowBounties},{p.BountyAmount.ToInvariantString()}");
                // Link options are optional trailing tokens; ReadMoneyBounties matches these exact
                // spellings case-sensitively and, when none are present, keeps the link settings
                // it already has.
                if (p.BountiesLinkToBuyIns) sb.Append(",LinkToEntries");
                if (p.BountiesLinkToRebuys) sb.Append(",LinkToRebuys");
                if (p.BountiesLinkToAddOns) sb.Append(",LinkToAddOns");
                if (p.SubtractBounties) sb.Append(",Subtract");
                sb.Append("\r\n");
                sb.Append($"MoneyExtras,{p.ShowExtras},{p.ExtraAmount.ToInvariantString()}\r\n");
                sb.Append($"MoneyTableFees,{p.ShowTableFees},{p.TableFeesFixedAmount.ToInvariantString()},{p.TableFeesUsePercentage},{p.TableFeesPercentage.ToInvariantString()}\r\n");
                sb.Append($"MoneyPrizePoolGuaranteed,{p.ShowPrizePoolGuaranteed},{p.PrizePoolGuaranteed.ToInvariantString()}\r\n");

                // PrizePercentages

                var percentages = p.GetCurrentPercentagesArray();
                sb.Append($"PrizePercentages");
                // The values are appended only when the assertion passes, that is when the array
                // is non-null and has at least PrizeCount entries.
                if (XLog.Assert(percentages != null && !(percentages.Count < p.PrizeCount), "ScheduleToText", "ScheduleToText"))
                {
                    sb.Append(',');
                    percentages.AppendAsInvariantCsv(sb);
                    sb.Append("\r\n");
                }

                // PrizePercentages any custom number of paid places percentages

                var customPlacesPrizePercentages = p.GetAllPrizePercentages();
                if (customPlacesPrizePercentages != null)
                {
                    foreach (var discretePlacesInt in customPlacesPrizePercentages.Keys)
                    {
                        var values = customPlacesPrizePercentages[discretePlacesInt];
                        sb.Append($"PrizePercentages_{discretePlacesInt},{values?.ToInvariantCsv()}");
                        sb.Append("\r\n");
                    }
                }

                // AutoPrizeCount - Only save for the current schedule or when having the feature

                if (isCurrentSched || AppConfig.UserHasFeatureAutoPrizeCount)
                {
                    sb.Append($"AutoPrizeCount,{p.AutoPrizeCountSelected}\r\n");
                    sb.Append($"AutoPrizeIncludeRebuys,{p.AutoPrizeIncludeRebuys}\r\n");
                    sb.Append($"AutoPrizePlacesPaid,{p.PlacesPaid}\r\n");
                    sb.Append($"AutoPrizeCustomPlacesPaid,{p.CustomPlacesPaidToString()}\r\n");
                }
                sb.Append($"PrizesRoundToNearest,{p.RoundToNearest.ToInvariantString()}\r\n");
                sb.Append($"FirstPrizeIsLargest,{p.FirstPrizeIsLargest}\r\n");
                sb.Append($"FormatMoneyAmountsAsCurrency,{p.FormatMoneyAmountsAsCurrency}\r\n");
            }
        }

        // Seating

        if (!isCurrentSched)
        {
            if ((selection?.SeatingSelected ?? true)                
                && sched.HasSeatingSettings)
            {
                sb.Append("# Seating");
                sb.Append("\r\n");

                var s = sched.SeatingSettings;
                sb.Append($"SeatingOptionOn,{s.SeatingOptionOn}\r\n");
                sb.Append($"InitialTableCount,{s.InitialTableCount}\r\n");
                sb.Append($"SeatsPerTable,{s.SeatsPerTable}\r\n");
                sb.Append($"InitialReservedSeats,{TableSeat.ToCsvList(s.InitialReservedSeats)}\r\n");
                sb.Append($"KeepPlayersInReservedSeats,{s.KeepPlayersInReservedSeats}\r\n");
                sb.Append($"EnableTableBalancingWarnings,{s.EnableTableBalancingWarnings}\r\n");
                sb.Append($"TableIndexFormat,{s.TableIndexFormat}\r\n");
                if (s.CustomTableNames != null)
                {
                    // Custom names are looked up as properties Table1 to Table25, and only
                    // non-empty names produce a CustomTableNameN row.
                    for (var i = 1; i <= 25; i++)
                    {
                        var name = s.CustomTableNames.StringProperty($"Table{i}", "");
                        if (!string.IsNullOrEmpty(name))
                        {
                            sb.Append($"CustomTableName{i},{XCsvFile.ToCsvFieldString(name)}\r\n");
                        }
                    }
                }
                sb.Append($"SeatDisplaySetting,{s.SeatDisplaySetting}\r\n");
                sb.Append($"SeatDisplayRecentMinutes,{s.SeatDisplayRecentMinutes}\r\n");
                sb.Append($"SeatDisplayFullScreenBeforeStartOfGame,{s.SeatDisplayFullScreenBeforeStartOfGame}\r\n");
                sb.Append($"SeatDisplayReplacePreviousNextBlinds,{s.SeatDisplayReplacePreviousNextBlinds}\r\n");
                sb.Append($"SeatDisplayOrder,{s.SeatDisplayOrder}\r\n");
                sb.Append($"SeatDisplayScrollSpeed,{s.SeatDisplayScrollSpeed}\r\n");
                sb.Append($"SeatDisplayTextSize,{s.SeatDisplayTextSize}\r\n");
                sb.Append($"SeatDisplayOutlineText,{s.SeatDisplayOutlineText}\r\n");
            }
        }

        // Model - Save last

        var importSettings = sched.ModelSettings;
        // Model settings come last and are written only when the selection is a
        // SettingsSelectionExport, which supplies the choice of what to append.
        if (importSettings != null)
        {
            // Used to attach the settings directly to schedule file. Now they should all be copied to selection first.
            if (selection is SettingsSelectionExport settings)
            {
                importSettings.AppendCSV(settings, sb);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Returns null only for a null line list; otherwise it always returns a schedule, even if some
    /// rows failed. A bad row is reported through errorHandler, which may be null, and parsing goes
    /// on with the next row. Later rows overwrite earlier ones with the same keyword, except Chip
    /// rows and level rows, which add to lists.
    /// </summary>
    public static XBlindSchedule? ScheduleFromText(
        string filename,
        List<List<string>> lines,
        Action<string>? errorHandler)
    {
        if (lines == null) return null;

        var blindSchedule = XBlindSchedule.NewEmptySchedule();
        // Holds the most recent level row so that a following Break row can attach its break to
        // it.
        XBlind? lastBlind = null;

        blindSchedule.setFileName(filename);
        // The counter is static, so it is reset here; it counts every entry of lines, skipped
        // blank and comment rows included, so error messages give the row's position in the input.
        _lineNum = 0;
        // Loading is set before any helper writes to the payout model, and the finally block
        // clears it and recalculates once at the end.
        blindSchedule.PayoutCalculatorModel.Loading = true;

        try
        {
            foreach (var fields in lines)
            {
                _lineNum++;
                // Empty rows, rows with an empty first field, and rows starting with ";" or "#"
                // are all skipped without error.
                if (fields.Count == 0) continue;
                var field1 = fields[0];
                if (field1.Length == 0) continue;
                if (field1.StartsWith(";"))
                {
                    continue;
                }
                if (field1.StartsWith("#"))
                {
                    continue;
                }

                try
                {
                    // Keyword matching uses string.Compare with ignoreCase true, so "name" and
                    // "NAME" are both accepted.
                    if (string.Compare(field1, "Created", true) == 0)
                    {
                        continue;
                    }
                    else if (string.Compare(field1, "Name", true) == 0)
                    {
                        if (fields.Count >= 2)
                        {
                            blindSchedule.Name = fields[1];
                        }
                    }
                    else if (string.Compare(field1, "Description", true) == 0)
                    {
                        if (fields.Count >= 2)
                        {
                            blindSchedule.Description = fields[1];
                        }
                    }
                    else if (string.Compare(field1, "Break", true) == 0)
                    {
                        // A Break row before any level row is dropped without an error.
                        if (lastBlind != null)
                        {
                            // Break is set before ReadBreak runs, so even when the length fails to
                            // parse the level keeps a break with a length of -1.
                            lastBlind.Break = true;
                            if (!ReadBreak(fields, lastBlind, out var error))
                            {
                                errorHandler?.Invoke(error!);
                            }
                        }
                    }
                    else if (0 == string.Compare(field1, "SmallBlindOrBreak", true))
                    {
                        continue;
                    }
                    else if (string.Compare(field1, "StartingStackSize", true) == 0)
                    {
                        if (!ReadStartingStackSize(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "Rebuys", true) == 0)
                    {
                        if (!ReadRebuys(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "AddOns", true) == 0)
                    {
                        if (!ReadAddOns(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "EarlyBirds", true) == 0)
                    {
                        if (!ReadEarlyBirds(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }

                    // Note: must stop parsing field names that get assumed are numbers

                    else if (string.Compare(field1, "Chip", true) == 0)
                    {
                        if (!ReadChip(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "ChipCalc", true) == 0)
                    {
                        if (!ReadChipCalc(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "ChipCalcAuto", true) == 0)
                    {
                        if (!ReadChipCalcAuto(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "ChipCalcManual", true) == 0)
                    {
                        if (!ReadChipCalcManual(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }

                    else if (string.Compare(field1, "MoneySimple", true) == 0)
                    {
                        if (!ReadMoneySimple(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "MoneyChips", true) == 0)
                    {
                        if (!ReadMoneyChips(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "MoneyBuyin", true) == 0)
                    {
                        if (!ReadMoneyBuyin(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "MoneyRebuys", true) == 0)
                    {
                        if (!ReadMoneyRebuys(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "MoneyAddOns", true) == 0)
                    {
                        if (!ReadMoneyAddOns(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "MoneyBounties", true) == 0)
                    {
                        if (!ReadMoneyBounties(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "MoneyExtras", true) == 0)
                    {
                        if (!ReadMoneyExtras(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "MoneyTableFees", true) == 0)
                    {
                        if (!ReadMoneyTableFees(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "MoneyPrizePoolGuaranteed", true) == 0)
                    {
                        if (!ReadMoneyPrizePoolGuaranteed(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (field1.StartsWith("PrizePercentages", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!ReadPrizePercentages(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "AutoPrizeCount", true) == 0)
                    {
                        if (!ReadAutoPrizeCount(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "AutoPrizeIncludeRebuys", true) == 0)
                    {
                        if (!ReadAutoPrizeIncludeRebuys(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "AutoPrizePlacesPaid", true) == 0)
                    {
                        if (!ReadAutoPrizePlacesPaid(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "AutoPrizeCustomPlacesPaid", true) == 0)
                    {
                        if (!ReadAutoPrizeCustomPlacesPaid(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "PrizesRoundToNearest", true) == 0)
                    {
                        if (!ReadPrizesRoundToNearest(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "FirstPrizeIsLargest", true) == 0)
                    {
                        if (!ReadFirstPrizeIsLargest(fields, blindSchedule, out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "FormatMoneyAmountsAsCurrency", true) == 0)
                    {
                        // The name passed here is used as a property name by SetProperty, so it
                        // must match a property on the payout model exactly.
                        if (!ReadBooleanField(fields, blindSchedule.PayoutCalculatorModel, "FormatMoneyAmountsAsCurrency", out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    // Put FormatChipValues after FormatMoneyAmounts.
                    else if (string.Compare(field1, "FormatChipValuesAsCurrency", true) == 0)
                    {
                        if (!ReadBooleanField(fields, blindSchedule, "FormatChipValuesAsCurrency", out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (string.Compare(field1, "FormatChipValuesAs100ths", true) == 0)
                    {
                        if (!ReadBooleanField(fields, blindSchedule, "FormatChipValuesAs100ths", out var error))
                        {
                            errorHandler?.Invoke(error!);
                        }
                    }
                    else if (SeatingSettings.IsCsvField(field1))
                    {
                        blindSchedule.SeatingSettings.ReadFromCsvFields(fields, out var error);
                        if (error != null)
                        {
                            errorHandler?.Invoke(LineError(error));
                        }
                    }
                    else
                    {
                        // Any first field that parses as an integer is treated as a level row,
                        // which is why keywords are tested first.
                        if (int.TryParse(field1, out var _))
                        {
                            // lastBlind is replaced even when ReadBlind returns null, so a Break
                            // row right after such a row is dropped; a level that comes back
                            // together with an error is still added.
                            lastBlind = ReadBlind(blindSchedule, fields, out var error);
                            if (lastBlind != null) blindSchedule.BlindList.Add(lastBlind);
                            if (error != null)
                            {
                                errorHandler?.Invoke(error);
                            }
                        }
                        else
                        {
                            // Rows no keyword claimed are offered to ModelSettings; if it does not
                            // read them either, the keyword is reported as invalid.
                            if (!blindSchedule.ModelSettings.HasFieldAndRead(fields, errorHandler))
                            {
                                // Catch typos
                                var error = LineError($"Invalid field '{field1}'");
                                errorHandler?.Invoke(error);
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // An exception thrown while handling one row is logged, and the loop continues
                    // with the next row.
                    XLog.Error(err);
                    LineError(err.Message);
                }
            }

            // Delete ChipList if there are no entries. Could happen if there are "Chip" rows with invalid fields.
            if (blindSchedule.HasChipList && blindSchedule.ChipList.Count == 0)
            {
                blindSchedule.RemoveChipList();
            }


            // Levels are renumbered only after all rows are read, because rows append levels one
            // at a time.
            blindSchedule.renumberLevels();
        }
        finally
        {
            // Runs even if an exception escapes the loop, so the payout model is never left in
            // Loading state; it is skipped when no money row created a payout model.
            if (blindSchedule.HasPayCalc)
            {
                blindSchedule.PayoutCalculatorModel.Loading = false;
                blindSchedule.PayoutCalculatorModel.RecalcAll();
            }
        }

        return blindSchedule;
    }

    public static string LineError(string error)
    {
        return $"Line {_lineNum}: {error}";
    }

    /// <summary>
    /// Static counter shared by every call, written by ScheduleFromText and read by LineError.
    /// </summary>
    static int _lineNum = 0;

    /// <summary>
    /// Only the small blind is required: if it fails to parse, the method returns null with an
    /// error. Each optional column that fails sets an error but the level is still returned, and
    /// when several fail only the last error survives. Negative values are ignored rather than
    /// stored, except an ante of -2, and each value is capped at 100,000,000, or 120 minutes for
    /// length.
    /// </summary>
    private static XBlind? ReadBlind(
        XBlindSchedule schedule,
        List<string> fields, 
        out string? error)
    {
        error = null;
        if (fields == null || fields.Count == 0) return null;
        var blind = new XBlind(schedule);
        try
        {
            // int.Parse also throws for values beyond the int range, which ends up in the catch as
            // an invalid blind.
            blind.SmallBlind = int.Parse(fields[0]);
            if (blind.SmallBlind < 0)
            {
                // The small blind is clamped into 0 to 100,000,000; for example -50 becomes 0.
                blind.SmallBlind = 0;
            }
            else if (blind.SmallBlind > 100000000)
            {
                blind.SmallBlind = 100000000;
            }
        }
        catch
        {
            error = LineError($"Invalid Blind definition: {fields[0]}");
            return null;
        }
        if (fields.Count >= 2 && fields[1].Length > 0)
        {
            try
            {
                int bigBlind = int.Parse(fields[1]);
                // A negative big blind is skipped and the level keeps its default, while the cap
                // also applies to that default.
                if (bigBlind >= 0)
                {
                    blind.BigBlind = bigBlind;
                }
                if (blind.BigBlind > 100000000)
                {
                    blind.BigBlind = 100000000;
                }
            }
            catch
            {
                error = LineError($"Not a valid Big Blind: {fields[1]}");
            }
        }
        if (fields.Count >= 3 && fields[2].Length > 0)
        {
            try
            {
                // "bb" in any case is stored as -2, and FormatAnteValue writes -2 back as "bb", so
                // the value survives a round trip.
                if (fields[2].Equals("bb", StringComparison.OrdinalIgnoreCase))
                {
                    blind.Ante = -2;
                }
                else
                {
                    int ante = int.Parse(fields[2]);
                    // -2 is also accepted as a number, so "-2" and "bb" load the same; any other
                    // negative ante is ignored.
                    if (ante >= 0 || ante == -2)
                    {
                        blind.Ante = ante;
                    }
                    if (blind.Ante > 100000000)
                    {
                        blind.Ante = 100000000;
                    }
                }
            }
            catch
            {
                error = LineError($"Not a valid Ante: {fields[2]}");
            }
        }

        if (fields.Count >= 4 && fields[3].Length > 0)
        {
            try
            {
                // For example "90s" gives 1.5 minutes; a whitespace-only column gives -1, which
                // the next check ignores.
                float length = ParseMinutesOrSeconds(fields[3]);
                if (length >= 0)
                {
                    blind.LevelLength = length;
                }
                // The cap also applies to a value already on the level, so a level never leaves
                // this method longer than 120 minutes.
                if (blind.LevelLength > 120f)
                {
                    blind.LevelLength = 120f;
                }
            }
            catch
            {
                error = LineError($"Not a valid Level Length: {fields[3]}");
            }
        }

        if (fields.Count >= 5 && fields[4].Length > 0)
        {
            // Only the title is trimmed; the message column is passed to LoadLevelMessage as read.
            blind.LevelTitle = fields[4]?.Trim();
        }

        if (fields.Count >= 6 && fields[5].Length > 0)
        {
            blind.LoadLevelMessage(fields[5]);
        }

        return blind;
    }

    /// <summary>
    /// A row with only the keyword gives a break length of -1 and succeeds. The length is read from
    /// column 3, the layout ScheduleToText writes, or else from column 1, so a short row like
    /// "Break,10" also works. Title, message and flags are applied even when the length failed to
    /// parse.
    /// </summary>
    private static bool ReadBreak(List<string> fields, XBlind blind, out string? error)
    {
        error = null;
        if (fields == null || fields.Count <= 1)
        {
            blind.BreakLength = -1;
            return true;
        }
        float breakLength = -1;
        try
        {
            if (fields.Count >= 4 && fields[3].Length > 0)
            {
                breakLength = ParseMinutesOrSeconds(fields[3]);
            }
            else if (fields.Count >= 2 && fields[1].Length > 0)
            {
                breakLength = ParseMinutesOrSeconds(fields[1]);
            }
            // Lengths outside 0 to 120 minutes become -1 rather than being clamped, unlike level
            // lengths, which are capped at 120.
            if (breakLength != -1)
            {
                if (breakLength < 0 || breakLength > 120f)
                {
                    breakLength = -1;
                }
            }
        }
        catch
        {
            error = LineError("Not a valid Break: '" + string.Join(",", fields) + "'");
            breakLength = -1;
        }
        blind.BreakLength = breakLength;

        if (fields.Count >= 5 && fields[4].Length > 0)
        {
            blind.BreakTitle = fields[4]?.Trim();
        }

        if (fields.Count >= 6 && fields[5].Length > 0)
        {
            blind.LoadBreakMessage(fields[5]);
        }

        if (fields.Count >= 7 && fields[6].Length > 0)
        {
            blind.LoadFlags(fields[6]);
        }

        // Returns false only when parsing the length threw; for example "Break,,,abc" sets length
        // -1 and reports an error.
        return error == null;
    }

    /// <summary>
    /// Clamps the size into 0 to 10,000,000 and creates chip stacks with it when none exist yet,
    /// otherwise just updates StartingStackSize.
    /// </summary>
    private static bool ReadStartingStackSize(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 2
            || !int.TryParse(fields[1], out var value))
        {
            error = LineError($"Invalid StartingStackSize definition");
            return false;
        }
        if (value < 0) value = 0;
        if (value > 10000000) value = 10000000;

        if (!schedule.HasChipStacks)
        {
            schedule.InitChipStacks(value);
        }
        else
        {
            schedule.ChipStacks.StartingStackSize = value;
        }
        return true;
    }

    /// <summary>
    /// Expects available,stackSize,maxPerPlayer. The stack size is clamped to 0 to 10,000,000 and
    /// the per-player maximum to 0 to 99; for example 150 becomes 99. When no chip stacks exist
    /// they are created with InitChipStacks(value1), otherwise only RebuyStackSize changes.
    /// </summary>
    private static bool ReadRebuys(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 4
            || !bool.TryParse(fields[1], out var available)
            || !int.TryParse(fields[2], out var value1)
            || !int.TryParse(fields[3], out var value2))
        {
            error = LineError($"Invalid Rebuys definition");
            return false;
        }
        if (value1 < 0) value1 = 0;
        if (value1 > 10000000) value1 = 10000000;
        if (value2 < 0) value2 = 0;
        if (value2 > 99) value2 = 99;

        if (!schedule.HasChipStacks)
        {
            schedule.InitChipStacks(value1);
        }
        else
        {
            schedule.ChipStacks.RebuyStackSize = value1;
        }
        schedule.ChipStacks.RebuysAvailable = available;
        schedule.ChipStacks.RebuysMaxPerPlayer = value2;

        return true;
    }

    /// <summary>
    /// Expects available,stackSize; the size is clamped to 0 to 10,000,000, and missing chip stacks
    /// are created with InitChipStacks(value) before availability is set.
    /// </summary>
    private static bool ReadAddOns(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 3
            || !bool.TryParse(fields[1], out var available)
            || !int.TryParse(fields[2], out var value))
        {
            error = LineError($"Invalid AddOns definition");
            return false;
        }
        if (value < 0) value = 0;
        if (value > 10000000) value = 10000000;

        if (!schedule.HasChipStacks)
        {
            schedule.InitChipStacks(value);
        }
        else
        {
            schedule.ChipStacks.AddOnStackSize = value;
        }
        schedule.ChipStacks.AddOnsAvailable = available;
        return true;
    }

    /// <summary>
    /// The auto-add column is optional, and an unreadable one only logs a warning without failing
    /// the row. Both the availability and auto-add flags are ANDed with the EarlyBirds feature, so
    /// without it they load as false while the chip count is still kept.
    /// </summary>
    private static bool ReadEarlyBirds(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 3
            || !bool.TryParse(fields[1], out var available)
            || !int.TryParse(fields[2], out var chips))
        {
            error = LineError($"Invalid EarlyBirds definition");
            return false;
        }
        bool? autoAdd = null;
        if (fields.Count >= 4)
        {
            if (bool.TryParse(fields[3], out var value))
            {
                autoAdd = value;
            }
            else
            {
                XLog.Warning("Invalid EarlyBirds definition (in Auto-add field)");
            }
        }
        if (chips < 0) chips = 0;
        if (chips > 10000000) chips = 10000000;

        if (!schedule.HasChipStacks)
        {
            // Missing chip stacks are created with an initial size of 3000 before the early-bird
            // values are stored on them.
            schedule.InitChipStacks(3000);
        }

        schedule.ChipStacks.EarlyBirdChips = chips;
        schedule.ChipStacks.EarlyBirdsAvailable = available && AppConfig.UserHasFeatureEarlyBirds;
        if (autoAdd.HasValue)
        {
            schedule.ChipStacks.EarlyBirdAutoAdd = autoAdd.Value && AppConfig.UserHasFeatureEarlyBirds;
        }

        return true;
    }

    /// <summary>
    /// Needs all six columns; the style name is matched case-insensitively, and the value is
    /// clamped to 1 to 10,000,000. The chip list is created before the chip is built, so a failure
    /// here can leave an empty list, which ScheduleFromText removes after the loop.
    /// </summary>
    private static bool ReadChip(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 6
            || !bool.TryParse(fields[1], out var showChip)
            || !int.TryParse(fields[2], out var value)
            || !int.TryParse(fields[3], out var color)
            || !int.TryParse(fields[4], out var stripeColor)
            || !Enum.TryParse<XChipStyle>(fields[5], true, out var style))
        {
            error = LineError($"Invalid Chip definition");
            return false;
        }

        if (!schedule.HasChipList)
        {
            schedule.InitChipList();
        }

        try
        {
            if (value < 1) value = 1;
            if (value > 10000000) value = 10000000;
            var clr1 = Color.FromArgb(color);
            var clr2 = Color.FromArgb(stripeColor);
            XChip c = new XChip(clr1, clr2, value, showChip, style);
            schedule.ChipList.Add(c);
        }
        catch (Exception err)
        {
            error = LineError($"Invalid Chip definition");
            XLog.Error(err);
            return false;
        }

        return true;
    }

    /// <summary>
    /// No range check is applied; the player count is also copied into RebuysAddonsCount.
    /// </summary>
    private static bool ReadChipCalc(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 3
            || !int.TryParse(fields[1], out var playerCount)
            || !bool.TryParse(fields[2], out var includeColorUps))
        {
            error = LineError($"Invalid ChipCalc definition");
            return false;
        }

        if (!schedule.HasChipCalc)
        {
            schedule.InitChipCalc();
        }
        var calc = schedule.ChipCalc;
        calc.PlayerCount = playerCount;
        calc.RebuysAddonsCount = playerCount;
        calc.IncludeColorUpChips = includeColorUps;

        return true;
    }

    /// <summary>
    /// Marks the calculator as automatic and stores the two integers unchecked; creating the
    /// calculator here does not need a ChipCalc row first.
    /// </summary>
    private static bool ReadChipCalcAuto(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 3
            || !int.TryParse(fields[1], out var numberToUse)
            || !int.TryParse(fields[2], out var countWeight))
        {
            error = LineError($"Invalid ChipCalc definition");
            return false;
        }

        if (!schedule.HasChipCalc)
        {
            schedule.InitChipCalc();
        }
        var calc = schedule.ChipCalc;
        calc.AutoCalcStartingStack = true;
        calc.NumberOfChipValuesToUse = numberToUse;
        calc.ChipCountWeight = countWeight;

        return true;
    }

    /// <summary>
    /// Requires Chip rows to have been read already, since counts are matched by position to
    /// GetSelectedChips. Every count must parse or the whole row is rejected. Slots past the
    /// shorter of the counts and the selected chips are zeroed, up to 12; for example counts 10,8,4
    /// with selected chips 25 and 100 give 25×10 and 100×8, and the third count is dropped.
    /// </summary>
    private static bool ReadChipCalcManual(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (!schedule.HasChipList)
        {
            error = LineError($"ChipCalcManual must appear after list of Chips");
            return false;
        }
        var counts = new List<int>();
        for (int i = 1; i < fields.Count; i++)
        {
            if (!int.TryParse(fields[i], out var count))
            {
                error = LineError($"Invalid ChipCalcManual definition");
                return false;
            }
            counts.Add(count);
        }

        if (!schedule.HasChipCalc)
        {
            schedule.InitChipCalc();
        }
        schedule.ChipCalc.AutoCalcStartingStack = false;
        var selectedChips = schedule.ChipList.GetSelectedChips();
        const int maxValues = 12;
        for (int i = 0; i < maxValues; i++)
        {
            if (i < counts.Count && i < selectedChips.Count)
            {
                schedule.ChipCalc.StartingStackChipValues[i] = selectedChips[i].ChipValue;
                schedule.ChipCalc.StartingStackChipCounts[i] = counts[i];
            }
            else
            {
                // In the case of not having enough chips -- previous chips should still be in the set, just
                // with a chip count of zero.
                schedule.ChipCalc.StartingStackChipValues[i] = 0;
                schedule.ChipCalc.StartingStackChipCounts[i] = 0;
            }
        }
        return true;
    }

    /// <summary>
    /// Amounts are parsed with invariant culture, so "12.50" reads the same in any locale, then
    /// clamped to 0 to 1,000,000; the boolean is stored inverted as ShowTournamentView.
    /// </summary>
    private static bool ReadMoneySimple(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 3
            || !bool.TryParse(fields[1], out var value)
            || !XDecimal<DecimalParams2>.TryParse(fields[2], CultureInfo.InvariantCulture, out var amount))
        {
            error = LineError($"Invalid MoneySimple definition");
            return false;
        }
        if (amount < 0) amount = 0;
        if (amount > 1000000) amount = 1000000U;

        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;
        payout.ShowTournamentView = !value;
        payout.SimplePrizePoolAmount = amount;

        return true;
    }

    /// <summary>
    /// Reads buy-in, rebuy and add-on amounts from one row, each clamped to 0 to 1,000,000;
    /// ScheduleToText writes these as separate MoneyBuyin, MoneyRebuys and MoneyAddOns rows
    /// instead.
    /// </summary>
    private static bool ReadMoneyChips(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 4
            || !XDecimal<DecimalParams2>.TryParse(fields[1], CultureInfo.InvariantCulture, out var buyin)
            || !XDecimal<DecimalParams2>.TryParse(fields[2], CultureInfo.InvariantCulture, out var rebuy)
            || !XDecimal<DecimalParams2>.TryParse(fields[3], CultureInfo.InvariantCulture, out var addon))
        {
            error = LineError($"Invalid MoneyChips definition");
            return false;
        }
        if (buyin < 0) buyin = 0;
        if (buyin > 1000000) buyin = 1000000U;
        if (rebuy < 0) rebuy = 0;
        if (rebuy > 1000000) rebuy = 1000000U;
        if (addon < 0) addon = 0;
        if (addon > 1000000) addon = 1000000U;

        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;
        payout.BuyinAmount = buyin;
        payout.RebuyAmount = rebuy;
        payout.AddOnAmount = addon;

        return true;
    }

    private static bool ReadMoneyBuyin(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 2
            || !XDecimal<DecimalParams2>.TryParse(fields[1], CultureInfo.InvariantCulture, out var buyin))
        {
            error = LineError($"Invalid MoneyBuyin definition");
            return false;
        }
        if (buyin < 0) buyin = 0;
        if (buyin > 1000000) buyin = 1000000U;

        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;
        payout.BuyinAmount = buyin;

        return true;
    }

    /// <summary>
    /// Availability goes to schedule.ChipStacks, while the amount goes to the payout model. The
    /// optional fourth column sets RebuysAddKnockouts and is skipped without error if it is not a
    /// boolean.
    /// </summary>
    private static bool ReadMoneyRebuys(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 3
            || !bool.TryParse(fields[1], out var available)
            || !XDecimal<DecimalParams2>.TryParse(fields[2], CultureInfo.InvariantCulture, out var amount))
        {
            error = LineError($"Invalid MoneyRebuys definition");
            return false;
        }
        if (amount < 0) amount = 0;
        if (amount > 1000000) amount = 1000000U;
        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        schedule.ChipStacks.RebuysAvailable = available;
        var payout = schedule.PayoutCalculatorModel;
        payout.RebuyAmount = amount;

        if (fields.Count >= 4)
        {
            if (bool.TryParse(fields[3], out var include))
            {
                payout.RebuysAddKnockouts = include;
            }
        }

        return true;
    }

    /// <summary>
    /// Mirrors ReadMoneyRebuys: the availability flag goes to ChipStacks and the clamped amount to
    /// the payout model.
    /// </summary>
    private static bool ReadMoneyAddOns(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 3
            || !bool.TryParse(fields[1], out var available)
            || !XDecimal<DecimalParams2>.TryParse(fields[2], CultureInfo.InvariantCulture, out var amount))
        {
            error = LineError($"Invalid MoneyAddOns definition");
            return false;
        }
        if (amount < 0) amount = 0;
        if (amount > 1000000) amount = 1000000U;

        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }

        schedule.ChipStacks.AddOnsAvailable = available;
        var payout = schedule.PayoutCalculatorModel;
        payout.AddOnAmount = amount;

        return true;
    }

    /// <summary>
    /// Tokens from the fourth column on are matched exactly and case-sensitively, and an unknown
    /// token does not fail the row. The four link flags are replaced only if at least one known
    /// token was found, so a row with no tokens keeps the current settings.
    /// </summary>
    private static bool ReadMoneyBounties(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 3
            || !bool.TryParse(fields[1], out var show)
            || !XDecimal<DecimalParams2>.TryParse(fields[2], CultureInfo.InvariantCulture, out var amount))
        {
            error = LineError($"Invalid MoneyBounties definition");
            return false;
        }
        if (amount < 0) amount = 0;
        if (amount > 1000000) amount = 1000000U;
        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;
        payout.ShowBounties = show;
        payout.BountyAmount = amount;

        var foundAny = false;

        var linkToBuyIn = false;
        var linkToRebuys = false;
        var linkToAddOns = false;
        var subtractBounties = false;
        for (int i = 3; i < fields.Count; i++)
        {
            switch (fields[i])
            {
                case "LinkToEntries":
                    {
                        linkToBuyIn = true;
                        foundAny = true;
                    }
                    break;
                case "LinkToRebuys":
                    {
                        linkToRebuys = true;
                        foundAny = true;
                    }
                    break;
                case "LinkToAddOns":
                    {
                        linkToAddOns = true;
                        foundAny = true;
                    }
                    break;
                case "Subtract":
                    {
                        subtractBounties = true;
                        foundAny = true;
                    }
                    break;
                default:
                    LineError($"Invalid field in MoneyBounties: '{fields[i]}'");
                    break;
            }
        }

        // If schedule is missing/added fields these will find no fields.
        // Existing saved values should be preserved in that case.

        if (foundAny)
        {
            payout.BountiesLinkToBuyIns = linkToBuyIn;
            payout.BountiesLinkToRebuys = linkToRebuys;
            payout.BountiesLinkToAddOns = linkToAddOns;
            payout.SubtractBounties = subtractBounties;
        }

        return true;
    }

    private static bool ReadMoneyExtras(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 3
            || !bool.TryParse(fields[1], out var showExtras)
            || !XDecimal<DecimalParams2>.TryParse(fields[2], CultureInfo.InvariantCulture, out var amount))
        {
            error = LineError($"Invalid MoneyExtras definition");
            return false;
        }
        if (amount < 0) amount = 0;
        if (amount > 1000000) amount = 1000000U;
        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;
        payout.ShowExtras = showExtras;
        payout.ExtraAmount = amount;

        return true;
    }

    /// <summary>
    /// The percentage columns are optional, and the percentage defaults to 10 when absent. A bad
    /// optional column sets an error and makes the method return false, yet all values are still
    /// stored on the payout model.
    /// </summary>
    private static bool ReadMoneyTableFees(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 3
            || !bool.TryParse(fields[1], out var show)
            || !XDecimal<DecimalParams2>.TryParse(fields[2], CultureInfo.InvariantCulture, out var amount))
        {
            error = LineError($"Invalid MoneyTableFees definition");
            return false;
        }
        if (amount < 0) amount = 0;
        else if (amount > 1000000) amount = 1000000U;

        bool usePercentage = false;
        XDecimal<DecimalParams1> percentage = 10;
        if (fields.Count >= 4 && !bool.TryParse(fields[3], out usePercentage))
        {
            error = LineError($"Invalid MoneyTableFees definition (TableFeesUsePercentage)");
        }

        if (fields.Count >= 5 && !XDecimal<DecimalParams1>.TryParse(fields[4], CultureInfo.InvariantCulture, out percentage))
        {
            error = LineError($"Invalid MoneyTableFees definition (TableFeesPercentage)");
        }
        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;
        payout.ShowTableFees = show;
        payout.TableFeesFixedAmount = amount;
        payout.TableFeesPercentage = percentage;
        payout.TableFeesUsePercentage = usePercentage;

        return error == null;
    }

    /// <summary>
    /// Same layout as the other Money rows: a show flag and an amount clamped to 0 to 1,000,000.
    /// </summary>
    private static bool ReadMoneyPrizePoolGuaranteed(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 3
            || !bool.TryParse(fields[1], out var show)
            || !XDecimal<DecimalParams2>.TryParse(fields[2], CultureInfo.InvariantCulture, out var amount))
        {
            error = LineError($"Invalid PrizePoolGuaranteed definition");
            return false;
        }
        if (amount < 0) amount = 0;
        if (amount > 1000000) amount = 1000000U;
        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;
        payout.ShowPrizePoolGuaranteed = show;
        payout.PrizePoolGuaranteed = amount;

        return true;
    }

    /// <summary>
    /// Accepts 1 to MaxConfigurablePlacesPaid values, each clamped to 0 to 100, and rejects the row
    /// if any fails to parse. The plain keyword sets the active percentages and also stores them
    /// under their count. A suffixed keyword must name the same count as the number of values and
    /// only stores them: PrizePercentages_3,50,30,20 is stored under 3, while
    /// PrizePercentages_4,50,30,20 is rejected.
    /// </summary>
    private static bool ReadPrizePercentages(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        const int max = XPayoutCalculatorModel.MaxConfigurablePlacesPaid;
        if (fields == null || fields.Count < 2 || fields.Count - 1 > max)
        {
            error = LineError($"Invalid PrizePercentages definition");
            return false;
        }
        var percents = new List<XDecimal<DecimalParams1>>();
        var count = 0;
        for (int i = 1; i < fields.Count; i++)
        {
            if (!XDecimal<DecimalParams1>.TryParse(fields[i], CultureInfo.InvariantCulture, out var percent))
            {
                error = LineError($"Invalid PrizePercentages definition");
                return false;
            }
            if (percent < 0)
            {
                percent = 0;
            }
            if (percent > 100)
            {
                percent = 100;
            }
            percents.Add(percent);
            count++;
        }
        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;

        if (fields[0].Contains('_'))
        {
            var parts = fields[0].Split('_');
            if (parts.Length != 2 || !int.TryParse(parts[1], out var countInName) || countInName != count)
            {
                error = LineError($"Invalid {fields[0]} definition");
                return false;
            }
            payout.SetCustomSchedulePrizePercentages(countInName, percents.ToArray());
        }
        else
        {
            payout.SetPercentages(percents);
            payout.SetCustomSchedulePrizePercentages(count, percents.ToArray()); // Copies for count
        }

        return true;
    }

    /// <summary>
    /// Sets AutoPrizeCountSelected from a boolean column, creating the payout model if needed.
    /// </summary>
    private static bool ReadAutoPrizeCount(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 2
            || !bool.TryParse(fields[1], out var value))
        {
            error = LineError($"Invalid AutoPrizeCount definition");
            return false;
        }
        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;
        payout.AutoPrizeCountSelected = value;

        return true;
    }

    private static bool ReadAutoPrizeIncludeRebuys(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 2
            || !bool.TryParse(fields[1], out var value))
        {
            error = LineError($"Invalid AutoPrizeIncludeRebuys definition");
            return false;
        }

        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;
        payout.AutoPrizeIncludeRebuys = value;

        return true;
    }

    /// <summary>
    /// Enum.TryParse is called without ignoreCase here, so the name must match its case exactly,
    /// unlike the chip style in ReadChip; a numeric string is also accepted by Enum.TryParse.
    /// </summary>
    private static bool ReadAutoPrizePlacesPaid(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 2 
            || !Enum.TryParse<XPlacesPaid>(fields[1], out var value))
        {
            error = LineError($"Invalid AutoPrizePlacesPaid definition");
            return false;
        }
        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;
        payout.PlacesPaid = value;

        return true;
    }

    /// <summary>
    /// A row with only the keyword sets an empty list, replacing any custom places paid. Each value
    /// is clamped to 2 to 200, for example 1 becomes 2, and one unparsable value rejects the whole
    /// row.
    /// </summary>
    private static bool ReadAutoPrizeCustomPlacesPaid(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 1)
        {
            return true;
        }

        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;

        var values = new List<int>();
        for (int i = 1; i < fields.Count; i++)
        {
            if (!int.TryParse(fields[i], out var value))
            {
                error = LineError($"Invalid AutoPrizeCustomPlacesPaid definition");
                return false;
            }
            if (value < 2)
            {
                value = 2;
            }
            else if (value > 200)
            {
                value = 200;
            }
            values.Add(value);
        }

        payout.CustomPlacesPaid = values;

        return true;
    }

    /// <summary>
    /// Clamps between PrizeMoneyUtils.MinRoundToNearest and 10,000 before storing, so a zero or
    /// negative value from the file cannot reach the payout model.
    /// </summary>
    private static bool ReadPrizesRoundToNearest(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 2
            || !XDecimal<DecimalParams2>.TryParse(fields[1], CultureInfo.InvariantCulture, out var value))
        {
            error = LineError($"Invalid PrizesRoundToNearest definition");
            return false;
        }

        if (value < PrizeMoneyUtils.MinRoundToNearest) value = PrizeMoneyUtils.MinRoundToNearest;
        if (value > 10000) value = 10000;

        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;
        payout.RoundToNearest = value;

        return true;
    }

    /// <summary>
    /// Sets FirstPrizeIsLargest from a boolean column, creating the payout model if needed.
    /// </summary>
    private static bool ReadFirstPrizeIsLargest(List<string> fields, XBlindSchedule schedule, out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 2
            || !bool.TryParse(fields[1], out var value))
        {
            error = LineError($"Invalid FirstPrizeIsLargest definition");
            return false;
        }

        if (!schedule.HasPayCalc)
        {
            schedule.InitPayCalc();
        }
        var payout = schedule.PayoutCalculatorModel;
        payout.FirstPrizeIsLargest = value;


        return true;
    }

    /// <summary>
    /// Used for flags that live either on the schedule or on its payout model; the value is
    /// assigned by property name through SetProperty on the given target.
    /// </summary>
    private static bool ReadBooleanField(
        List<string> fields, 
        XObject target, 
        string fieldName,
        out string? error)
    {
        error = null;
        if (fields == null || fields.Count < 2
            || !bool.TryParse(fields[1], out var value))
        {
            error = LineError($"Invalid {fieldName} definition");
            return false;
        }

        target.SetProperty(fieldName, value);

        return true;
    }

    /// <summary>
    /// -1 is written as an empty column, which ReadBlind skips, so the level keeps its default big
    /// blind on load.
    /// </summary>
    private static string FormatBlindValue(int value)
    {
        if (value == -1)
        {
            return ""; // Empty
        }
        return value.ToString();
    }

    private static string FormatAnteValue(int value)
    {
        if (value == -1)
        {
            return ""; // Empty
        }
        if (value == -2)
        {
            return "bb";
        }
        return value.ToString();
    }

    /// <summary>
    /// -1 becomes an empty column and 0 becomes "0". Values under one minute are written as seconds
    /// with an "s" suffix, and larger values as decimal minutes; for example 0.5 gives "30s" and
    /// 2.5 gives "2.5", always with invariant formatting.
    /// </summary>
    private static string FormatMinutesOrSeconds(float value)
    {
        if (value == -1f)
        {
            return ""; // Empty
        }

        if (value == 0)
        {
            return "0";
        }

        if (value < 1)
        {
            return ((value * 60f).ToString(CultureInfo.InvariantCulture)) + "s"; // 1 letter, Seconds
        }
        else
        {
            return value.ToString(CultureInfo.InvariantCulture); // Minutes, 0 letters
        }
    }

    /// <summary>
    /// Blank input gives -1. Input is lowercased first, so "45S" is read as 45 seconds, i.e. 0.75
    /// minutes; otherwise the value is minutes. float.Parse throws on bad text, and the callers
    /// catch that.
    /// </summary>
    private static float ParseMinutesOrSeconds(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return -1f;
        }

        value = value.ToLower();
        float length;
        if (value.EndsWith("s"))
        {
            // Seconds
            length = float.Parse(value.TrimEnd('s'), CultureInfo.InvariantCulture);
            length /= 60f;
        }
        else
        {
            // Minutes
            length = float.Parse(value, CultureInfo.InvariantCulture);
        }

        return length;
    }

    /// <summary>
    /// Copies each part of the source schedule into the model's schedule only when the source has
    /// that part and the selection includes it. The chip calculator is copied only when both chip
    /// stacks and chip list were copied in this call. NotifyCustomScheduleLoaded is called once at
    /// the end, whichever parts were copied.
    /// </summary>
    public static void LoadSettings(XBlindSchedule sourceSchedule, XBlindsModel destModel, SettingsSelection selection)
    {
        if (!XLog.AssertNotNull(sourceSchedule, nameof(sourceSchedule), "LoadSettings")) return;

        var destSchedule = destModel.BlindSchedule;

        // Tournament Info
        if (sourceSchedule.HasName 
            && selection.TournamentInfoSelected)
        {
            destSchedule.Name = sourceSchedule.Name;
            destSchedule.Description = sourceSchedule.Description;
            destModel.NotifyScheduleInfoChanged(); 
        }

        // XChipStacks

        var hasChips = false;
        if (sourceSchedule.HasChipStacks 
            && selection.ChipStacksSelected)
        {
            destSchedule.ChipStacks.CopyFrom(sourceSchedule.ChipStacks);
            // The chip format flags are set by both the stacks and the list branches, from the
            // same source values, so either selection alone carries them over.
            destSchedule.FormatChipValuesAsCurrency = sourceSchedule.FormatChipValuesAsCurrency;
            destSchedule.FormatChipValuesAs100ths = sourceSchedule.FormatChipValuesAs100ths;
            hasChips = true;
        }
        
        var hasList = false;
        if (sourceSchedule.HasNonEmptyChipList
            && selection.ChipListSelected)
        {
            // The list is merged through AddMissingAndSelect rather than replaced, so chips
            // already in the destination stay in it.
            destSchedule.ChipList.AddMissingAndSelect(sourceSchedule.ChipList);
            destSchedule.FormatChipValuesAsCurrency = sourceSchedule.FormatChipValuesAsCurrency;
            destSchedule.FormatChipValuesAs100ths = sourceSchedule.FormatChipValuesAs100ths;
            hasList = true;
        }

        // XChipStartingStackCalculator

        if (sourceSchedule.HasChipCalc
            && hasChips
            && hasList)
        {
            destSchedule.ChipCalc.CopyChipCalcValuesFrom(sourceSchedule.ChipCalc);
        }

        // Blind Schedule
        if (sourceSchedule.HasAnyBlindLevels
            && selection.BlindsScheduleSelected)
        {
            // Blind levels are copied with notification and the current schedule is saved right
            // away.
            destModel.CopyScheduleAndNotify(sourceSchedule);
            destModel.SaveCurrentSchedule();
        }


        // PayCalc
        if (sourceSchedule.HasPayCalc
            && selection.MoneyAndPrizesSelected)
        {
            destSchedule.CopyPayCalcOnly(sourceSchedule);
            // After the payout data is copied its state is saved with a delay.
            destSchedule.PayoutCalculatorModel.SaveStateDelayed();
        }

        // Seating
        if (sourceSchedule.HasSeatingSettings
            && selection.SeatingSelected)
        {
            destSchedule.CopySeatingOnly(sourceSchedule);
            // Seating is copied onto the destination schedule and then on to the model's live
            // Seating object.
            destSchedule.SeatingSettings.CopyTo(destModel.Seating);
        }

        // Model
        if (sourceSchedule.HasModelSettings)
        {
            if (selection is SettingsSelectionImport settings)
            {
                // Sidebar saving is suspended while settings are copied and resumed before one
                // explicit SaveSidebars call, so the save happens once after the copy.
                destModel.SidebarModel.SuspendSave = true;
                sourceSchedule.ModelSettings.CopySettingsToModel(settings, destModel);
                destModel.SidebarModel.SuspendSave = false;
                destModel.SidebarModel.SaveSidebars();
            }
        }
        destModel.NotifyCustomScheduleLoaded();
    }
}
