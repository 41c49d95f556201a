using System;
using System.Collections.Generic;

using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Models.Players
{
	public class PlayerEntry : XObject, IComparable
	{
		//----------------------------------------------------------------------------
		public readonly Player Player;
		public readonly GameStatusModel GameStatus;

		//------------------------------------------------------------------------------
		public PlayerEntry(Player player, GameStatusModel gameStatus)
		{
			Player = player;
			GameStatus = gameStatus;
			// Counts are set before _loading is cleared, so these sets do not notify or save; the
			// field initialiser starts as true.
			EntryCount = 0;
			KnockoutCount = 0;
			RebuyCount = 0;
			AddOnCount = 0;
			ReceivedEarlyBirdBonusChips = false;
			BountyChipCount = 0;
			_loading = false;
			UpdateCsvLine();
		}
		public PlayerEntry(Player player, GameStatusModel gameStatus, XCsvFile csvFile, List<string> csvLine)
		{
			// SYNCHRONIZE with UpdateCsvLineHeading and WriteCsvLine

			_loading = true;

			Player = player;
			GameStatus = gameStatus;
			loadField("EntryCount");
			loadField("KnockoutCount");
			loadField("RebuyCount");
			loadField("AddOnCount");
			loadFieldBool("ReceivedEarlyBirdBonusChips");
			loadField("BountyChipCount");
			_loading = false;
			UpdateCsvLine();

			void loadField(String fieldName)
			{
				try
				{
					// A missing column or unparsable cell becomes 0 (false for bool), so older
					// files without a column still load.
					var headingIndex = csvFile.GetHeadingIndex(fieldName);
					if (headingIndex != -1 && int.TryParse(csvLine[headingIndex], out int value))
						SetProperty(fieldName, value);
					else
						SetProperty(fieldName, 0);
				}
				catch (Exception e)
				{
					XLog.Error(e);
					SetProperty(fieldName, 0);
				}
			}
			void loadFieldBool(String fieldName)
			{
				try
				{
					var headingIndex = csvFile.GetHeadingIndex(fieldName);
					if (headingIndex != -1 && bool.TryParse(csvLine[headingIndex], out bool value))
						SetProperty(fieldName, value);
					else
						SetProperty(fieldName, false);
				}
				catch (Exception e)
				{
					XLog.Error(e);
					SetProperty(fieldName, false);
				}
			}
		}

		//----------------------------------------------------------------------------
		public int EntryCount
		{
			get { return GetInt(0); }
			set { Set(value); }
		}
		public int KnockoutCount
		{
			get { return GetInt(0); }
			set { Set(value); }
		}
		public int RebuyCount
		{
			get { return GetInt(0); }
			set { Set(value); }
		}
		public int AddOnCount
		{
			get { return GetInt(0); }
			set { Set(value); }
		}
		public bool ReceivedEarlyBirdBonusChips
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public int BountyChipCount
		{
			get { return GetInt(0); }
			set { Set(value); }
		}

		//----------------------------------------------------------------------------
		public String CsvLine { get; private set; }

		//----------------------------------------------------------------------------
		public bool IsInTournament => EntryCount > KnockoutCount;

		//----------------------------------------------------------------------------
		protected override void OnPropertyChanged(string propertyName)
		{
			if (_loading)
				return;
			// CsvLine is rebuilt before listeners run so they see the new line.
			UpdateCsvLine();
			base.OnPropertyChanged(propertyName);
			GameStatus.PlayerEntryUpdated(this);
		}

		//----------------------------------------------------------------------------
		public int CompareTo(Object obj)
		{
			PlayerEntry other;
			if (obj == null || (other = obj as PlayerEntry) == null)
				return 1;
			return Player.Nickname.CompareTo(other.Player.Nickname);
		}

		//============================================================================
		// PRIVATE
		//----------------------------------------------------------------------------
		private bool _loading = true;

		//----------------------------------------------------------------------------
		private void UpdateCsvLine()
		{
			XLog.Assert(!_loading);
			// Column order differs from property order: the early-bird flag comes before rebuys;
			// reading matches by heading name, not position.
			CsvLine = String.Format("{0},\"{1}\",{2},{3},{4},{5},{6},{7}", 
					Player.PlayerId, 
					Player.Nickname, 
					EntryCount, 
					KnockoutCount, 
					ReceivedEarlyBirdBonusChips, 
					RebuyCount, 
					AddOnCount, 
					BountyChipCount);
		}
	}
}
