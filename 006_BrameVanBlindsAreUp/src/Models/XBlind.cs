/*
 * Models one level of a blind schedule: its small blind, big blind and ante, an optional break,
 * titles, messages and display flags. Negative sentinel values stand for defaults: BigBlind -1
 * means twice the small blind, Ante -1 means no ante and -2 means an ante equal to the big blind,
 * and BreakLength -1 follows the level length while 0 means an indefinite break. The text getters
 * format amounts through the parent schedule's FormatChipValue when a schedule is attached, and
 * otherwise with group separators. The Load methods turn user-entered strings into messages and
 * flags, and MoveBreakTo hands a level's break settings to another level.
 */
using System;
using System.Text;

namespace BrameVan.BlindsAreUp.Models
{
	//*******************
	//*******************
	//***   XBLIND   ****
	//*******************
	//*******************
	public class XBlind
	{
		//Fields: Level Level is 1,2,3,4
		public readonly XBlindSchedule ParentSchedule;

		public int Level = 1;
		public string LevelTitle;
		public string BreakTitle;
		/// <summary>
		/// Break marks that this level carries a break; BreakLength, BreakTitle, BreakMessage and
		/// the ShowAsPause flag describe it.
		/// </summary>
		public bool Break = false;
		/// <summary>
		/// SetLevelMessage tells an explicitly set message, which may be empty, apart from no
		/// message; LoadLevelMessage keeps the two fields in step.
		/// </summary>
		public bool SetLevelMessage;
		public string LevelMessage;
		public bool SetBreakMessage;
		public string BreakMessage;

		[Flags]
		public enum LevelFlags
		{
			None = 0,
			ShowAsPause = 1,
		}

		public LevelFlags Flags;

		//Fields: Sizes
		public int SmallBlind = 10;
		/// <summary>
		/// -1 means the big blind is derived as twice the small blind instead of being stored.
		/// </summary>
		public int BigBlind = -1;
		/// <summary>
		/// -1 means no ante, -2 means a big blind ante, and any other value is a literal amount.
		/// </summary>
		public int Ante = -1;
		/// <summary>
		/// BreakLength -1 follows the level length, 0 is indefinite and a positive value is a
		/// custom length; LevelLength -1 means the level has no length of its own.
		/// </summary>
		public float BreakLength = -1f;
		public float LevelLength = -1f;

		//Fields: Temp
		public string TempLevelTitle;
		/// <summary>
		/// The clone constructor does not copy the Temp fields; MoveBreakTo carries the two break
		/// ones across.
		/// </summary>
		public string TempBreakTitle;
		public string TempLevelMessage;
		public string TempBreakMessage;

		//Ctor
		public XBlind(XBlindSchedule parentSchedule)
		{
			ParentSchedule = parentSchedule;
		}
		/// <summary>
		/// BigBlind and Ante stay at -1, so the big blind is twice the small blind and the level
		/// has no ante.
		/// </summary>
		public XBlind(XBlindSchedule parentSchedule, int levelNumber, int smallBlindSize)
		{
			ParentSchedule = parentSchedule;
			Level = levelNumber;
			SmallBlind = smallBlindSize;
		}
		public XBlind(XBlindSchedule parentSchedule, int levelNumber, int smallBlindSize, int bigBlindSize, int anteSize)
		{
			ParentSchedule = parentSchedule;
			Level = levelNumber;
			SmallBlind = smallBlindSize;
			BigBlind = bigBlindSize;
			Ante = anteSize;
		}
		//Clone Constructor
		public XBlind(XBlindSchedule parentSchedule, XBlind clone, bool includeBreak = true)
		{
			// Copies every value field except the Temp ones; ParentSchedule comes from the
			// argument, so the copy can belong to another schedule.
			ParentSchedule = parentSchedule;

			Level = clone.Level;
			LevelTitle = clone.LevelTitle;
			BreakTitle = clone.BreakTitle;
			Flags = clone.Flags;

			SmallBlind = clone.SmallBlind;
			BigBlind = clone.BigBlind;
			Ante = clone.Ante;

			SetLevelMessage = clone.SetLevelMessage;
			LevelMessage = clone.LevelMessage;
			SetBreakMessage = clone.SetBreakMessage;
			BreakMessage = clone.BreakMessage;

			// With includeBreak false, Break stays false and both BreakLength and LevelLength stay
			// -1, so the copy has no break and no level length of its own.
			if(includeBreak)
			{
				Break = clone.Break;
				BreakLength = clone.BreakLength;
				LevelLength = clone.LevelLength;
			}
		}


		//Methods: ToString
		public override string ToString()
		{
			return getBlindsText(true);
		}


		public bool HasLevelTitle { get { return !string.IsNullOrEmpty(LevelTitle); } }

		public bool HasBreakTitle { get { return !string.IsNullOrEmpty(BreakTitle); } }

		public bool ShowAsPause
		{
			get { return (Flags & LevelFlags.ShowAsPause) == LevelFlags.ShowAsPause; }
			set
			{
				// Sets or clears only the ShowAsPause bit and leaves any other bits alone.
				if (value)
					Flags = Flags | LevelFlags.ShowAsPause;
				else
					Flags = Flags & ~LevelFlags.ShowAsPause;
			}
		}

		public string FlagsAsString
		{
			// Returns the enum name, such as "ShowAsPause", which LoadFlags can parse back.
			get { return (Flags == LevelFlags.None) ? "" : Flags.ToString(); }
		}

		public void LoadLevelMessage(string message)
		{
			// Null or whitespace-only input clears the message and marks it unset.
			if (string.IsNullOrWhiteSpace(message))
			{
				SetLevelMessage = false;
				LevelMessage = null;
				return;
			}

			SetLevelMessage = true;

			// The "-" check runs before trimming, so " - " is stored as "-" and not blanked; the
			// kept text is then cut to 100 characters.
			if (message == "-")
				message = ""; //special case where the user wants it blank
			else
				message = message.Trim();

			if (message.Length > 100)
				message = message.Substring(0, 100);
			
			LevelMessage = message;
		}
		//
		public void LoadBreakMessage(string message)
		{
			// Follows the same rules as LoadLevelMessage.
			if (string.IsNullOrWhiteSpace(message))
			{
				SetBreakMessage = false;
				BreakMessage = null;
				return;
			}

			SetBreakMessage = true;

			if (message == "-")
				message = ""; //special case where the user wants it blank
			else
				message = message.Trim();

			if (message.Length > 100)
				message = message.Substring(0, 100);

			BreakMessage = message;
		}

		public void LoadFlags(string message)
		{
			if (string.IsNullOrWhiteSpace(message))
			{
				Flags = LevelFlags.None;
				return;
			}

			// Text that does not parse leaves Flags unchanged; Enum.TryParse also accepts
			// comma-separated names and numeric strings.
			if (Enum.TryParse(message, out LevelFlags tempFlags))
			{
				Flags = tempFlags;
			}
		}




		//********************
		//*** GETTERS ********
		//********************
		//Methods: ToString
		public string getBlindsText(bool twoLines)
		{
			// Example with SB 50, BigBlind -1, Ante 10 and no schedule: two lines give "50 /
			// 100\n( 10 )", one line gives "50 / 100  ( 10 )".
			string output = getSmallBlindText() + " / " + getBigBlindText();

			if (HasAnte)
			{
				if (twoLines)
					output += "\n( " + getAnteText() + " )";
				else
					output += "  ( " + getAnteText() + " )";
			}

			return output;
		}
		//
		public string getBlindsTextSingleLine()
		{
			return getBlindsText(false);
		}

		public string getSmallBlindText()
		{
			return FormatBlindValue(SmallBlind);
		}

		public string getBigBlindText()
		{
			int bbValue;
			// The derived value is capped at 100,000,000 here, while BigBlindAmount applies no
			// cap.
			if (BigBlindIs2xSB)
				bbValue = Math.Min(SmallBlind * 2, 100000000);
			else
				bbValue = BigBlind;

			return FormatBlindValue(bbValue);
		}

		public string getAnteText()
		{
			// Goes through AnteAmount, so a -2 ante shows the big blind value.
			if (HasAnte)
				return FormatBlindValue(AnteAmount);
			else
				return "";
		}

		private string FormatBlindValue(int rawValue)
		{
			// "n0" groups digits with no decimals under the current culture, so 1500 becomes
			// "1,500" in English cultures.
			return (ParentSchedule != null)
				? ParentSchedule.FormatChipValue(rawValue)
				: rawValue.ToString("n0");
		}






		//Text properties for XSchedule
		public string FormattedSmallBigBlindsText => getSmallBlindText() + " / " + getBigBlindText();

		public string FormattedAnteText => HasAnte ? ("( " + getAnteText() + " )") : "";




		public bool BigBlindIs2xSB { get { return BigBlind == -1; } }

		public int BigBlindAmount => BigBlindIs2xSB ? (SmallBlind * 2) : BigBlind;

		/// <summary>
		/// HasAnte is true for a big blind ante (-2) as well as for literal amounts.
		/// </summary>
		public bool HasAnte { get { return Ante != -1; } }

		public bool IsBigBlindAnte { get { return Ante == -2; } }

		/// <summary>
		/// Example: SB 50, BigBlind -1, Ante -2 gives 100.
		/// </summary>
		public int AnteAmount =>
			Ante == -1 ? 0 :
			Ante == -2 ? BigBlindAmount :
			Ante;

		/// <summary>
		/// Example: SB 100 gives 100 / 3.5 = 28 in GetAnteAmount, and the largest ante list entry
		/// not above 28 is 25.
		/// </summary>
		public int DefaultAnte => XBlindLists.GetAnteAmount(SmallBlind, 5);

		public bool HasLevelLength { get { return LevelLength != -1; } }

		public bool HasBreak { get { return Break; } }

		/// <summary>
		/// Returns 0 both when there is no break and for an indefinite break; levelLength is used
		/// only when BreakLength is -1.
		/// </summary>
		public float EffectiveBreakLength(float levelLength)
		{
			if (BreakLengthIsCustom)
				return BreakLength;

			if (BreakLevelIsSameAsLevel)
				return levelLength;

			return 0;
		}

		public string LevelLengthString => XLevelLength.FormatLength(LevelLength);

		public bool BreakLevelIsSameAsLevel { get { return Break && BreakLength == -1; } }

		public bool BreakLengthIsIndefinite { get { return Break && BreakLength == 0; } }

		public bool BreakLengthIsCustom { get { return Break && BreakLength > 0; } }

		public string BreakTextForTimer
		{
			get
			{
				if (!Break)
					return "";

				// ShowAsPause chooses the alternate localized break text.
				return ((Flags & LevelFlags.ShowAsPause) == LevelFlags.ShowAsPause)
					? Features.Language.Lang.GetString(Features.Language.LangStringId.timer_break_alt)
					: Features.Language.Lang.GetString(Features.Language.LangStringId.timer_break);
			}
		}

		public string BreakTextForEditor
		{
			get
			{
				if (!Break)
					return "";

				// The editor shows fixed English words, not localized text.
				return ((Flags & LevelFlags.ShowAsPause) == LevelFlags.ShowAsPause)
				? "Pause" : "Break";
			}
		}


		#region Mass Modifiers
		/// <summary>
		/// Overwrites the other level's break fields with this level's, then resets this level to
		/// no break; blinds, level title, level message and LevelLength stay on both levels.
		/// </summary>
		public void MoveBreakTo(XBlind otherLevel)
		{
			otherLevel.Break = this.Break;
			otherLevel.BreakTitle = this.BreakTitle;
			otherLevel.Flags = this.Flags;
			otherLevel.BreakLength = this.BreakLength;
			otherLevel.TempBreakTitle = this.TempBreakTitle;
			otherLevel.SetBreakMessage = this.SetBreakMessage;
			otherLevel.BreakMessage = this.BreakMessage;
			otherLevel.TempBreakMessage = this.TempBreakMessage;

			this.Break = false;
			this.BreakTitle = null;
			this.Flags = LevelFlags.None;
			this.BreakLength = -1;
			this.TempBreakTitle = null;
			this.SetBreakMessage = false;
			this.BreakMessage = null;
			this.TempBreakMessage = null;
		}
		#endregion
	}
}
