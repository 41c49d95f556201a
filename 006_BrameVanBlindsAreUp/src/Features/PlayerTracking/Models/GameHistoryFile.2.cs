/*
 * Holds one game-history record as XObject properties, filled from two-cell CSV rows where the
 * first cell names a property and the second holds its text. The SetField methods parse that text
 * as a date, string or integer and store it under the named property, and AddPrize appends prize
 * amounts to PrizeList. PrizeList reads as null until something assigns it, such as Clear, so
 * AddPrize depends on that list existing.
 */
namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models
{
   using System;
   using System.Collections.Generic;
   using System.Globalization;
   using XLib;

   public partial class GameHistoryFile
   {
      public partial class Data : XObject
      {
         public string Error
         {
            set => Set(value);
         }

         public DateTime GameStarted => Get<DateTime>(default(DateTime));

         public string GameTitle => GetString("");

         public int EntryCount
         {
            get => GetInt(0);
            set => Set(value);
         }

         public int KnockoutCount
         {
            set => Set(value);
         }

         public int RebuyCount
         {
            set => Set(value);
         }

         public int AddOnCount
         {
            set => Set(value);
         }

         public int EarlyBirdCount
         {
            set => Set(value);
         }

         public int BountyCount
         {
            set => Set(value);
         }

         public int PrizePool => GetInt(0);

         public List<int> PrizeList
         {
            get => Get<List<int>>(null);
            set => Set(value);
         }

         public Data()
         {
            PlayerEntries = new XCollection<PlayerEntry>(true);
         }

         public void Clear()
         {
            // The prize list is assigned after ClearProperties so the record ends with an empty
            // list rather than none.
            ClearProperties();
            PrizeList = new List<int>();
            PlayerEntries.Clear();
         }

         public void SetFieldDateTime(List<string> csvLine)
         {
            // A null row, or one without both a name cell and a value cell, fails the assertion
            // and is skipped.
            if (!XLog.Assert(csvLine != null && csvLine.Count >= 2))
               return;
            // Text must match the exact pattern of a four-digit year, month and day, then a
            // 24-hour hour and minute, and is read as local time; anything else leaves the
            // property unchanged.
            if (!DateTime.TryParseExact(csvLine[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var dateTime))
               return;
            SetProperty(csvLine[0], dateTime);
         }
         
         public void SetFieldString(List<string> csvLine)
         {
            if (!XLog.Assert(csvLine != null && csvLine.Count >= 2))
               return;
            SetProperty(csvLine[0], csvLine[1]);
         }

         public void SetFieldInt(List<string> csvLine)
         {
            if (!XLog.Assert(csvLine != null && csvLine.Count >= 2))
               return;
            // Text that is not a whole number, such as "12.5" or an empty cell, leaves the
            // property unchanged.
            if (!int.TryParse(csvLine[1], out var intValue))
               return;
            SetProperty(csvLine[0], intValue);
         }

         public void AddPrize(List<string> csvLine)
         {
            if (!XLog.Assert(csvLine != null && csvLine.Count >= 2))
               return;
            if (!int.TryParse(csvLine[1], out var intValue))
               return;
            // Prizes go into the list in call order, and a skipped non-numeric row moves every
            // later prize up one place.
            PrizeList.Add(intValue);
         }
      }
   }

}
