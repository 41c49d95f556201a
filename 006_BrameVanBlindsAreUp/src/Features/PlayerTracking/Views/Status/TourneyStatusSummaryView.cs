/*
 * Builds and refreshes a tournament summary, either for a live blinds model or for a saved
 * game-history record, chosen by which constructor is used. Construction lays out a header, a
 * status table of labelled rows, a prizes table and a player-entries table, then registers each
 * status row with its value source, visibility flag and formatter. Rows start with empty text;
 * Refresh reads every source again, formats values through the static formatters, hides rows whose
 * show flag is false or whose formatter returns null, and rebuilds the prizes and player tables
 * from scratch. Exactly one of _blindsModel and _gameData is set, and every update method branches
 * on which one it is.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.Status
{
	#nullable enable

	public class TourneyStatusSummaryView : XTableLayoutView
	{
		/// <summary>
		/// Set only for the live view. UpdateDateTitleHeader and UpdatePrizesTable check it first,
		/// so it takes priority over _gameData.
		/// </summary>
		private XBlindsModel?		 _blindsModel;
		private GameHistoryData?	 _gameData;
		private XTableLayoutView?	 _dataHeaderLayout;
		private XTextView?			 _txtGameStart, _txtGameTitle;
				XCollection<PlayerEntry> _playerEntries;
		/// <summary>
		/// One entry per status row in the order added; separator rows are not stored here because
		/// they never change.
		/// </summary>
		private List<StatusRowData>	 _rowData;
		private XTableLayoutView?	 _statusTable, _prizesTable, _playerEntriesTable;
		/// <summary>
		/// Read by AddTableRow when each row's views are created, so changing them only affects
		/// rows added afterwards.
		/// </summary>
		private float				 LabelFontSize, ValueFontSize;

		public TourneyStatusSummaryView(XBlindsModel blindsModel)
		{
			InitialiseForBlindsModel(blindsModel);
		}

		public TourneyStatusSummaryView(GameHistoryData gameData, bool fullData = true)
		{
			InitialiseForGameHistoryData(gameData, fullData);
		}

		// PRIVATE METHODS ============================================================

		private void InitialiseForBlindsModel(XBlindsModel blindsModel)
		{
			_blindsModel   = blindsModel;
			_playerEntries = blindsModel.GameStatus.PlayerEntries;

			// CreateView must run before any AddStatusTableRow call, because it creates
			// _statusTable and _rowData.
			CreateView();

			GameStatusModel	   gameStatus	= _blindsModel.GameStatus;
			XChipStackSizes	   stackSizes	= gameStatus.StackSizes;
			XPayoutCalculatorModel payCalc2 = _blindsModel.GameStatus.PayCalc;

			AddStatusSeparatorRow();
			// Live rows name properties with string literals that are looked up at refresh time,
			// so a renamed model property is not caught at compile time.
			AddStatusTableRow("Start Time",				blindsModel,  "TournamentStartLocalDateTime",	TourneyStatusSummaryView.FormatShortTime);
			AddStatusSeparatorRow();
			AddStatusTableRow("Entries",				payCalc2,	  "Players",		    			TourneyStatusSummaryView.FormatInt);
			// The six-argument form adds a visibility source: this row shows only while
			// stackSizes.EarlyBirdsAvailable reads as true.
			AddStatusTableRow("Early Birds",			payCalc2,	  "EarlyBirds",			 stackSizes,   "EarlyBirdsAvailable",   TourneyStatusSummaryView.FormatInt);
			AddStatusTableRow("Rebuys",					payCalc2,	  "Rebuys",				 stackSizes,   "RebuysAvailable",    	TourneyStatusSummaryView.FormatInt);
			AddStatusTableRow("Add-ons",				payCalc2,	  "AddOns",				 stackSizes,   "AddOnsAvailable",    	TourneyStatusSummaryView.FormatInt);
			AddStatusTableRow("Extras",					payCalc2,	  "Extras",				 payCalc2	,  "ShowExtras",    	     	TourneyStatusSummaryView.FormatInt);
			AddStatusTableRow("Bounties",				payCalc2,	  "BountiesUser",		 payCalc2  ,  "ShowBounties",          	TourneyStatusSummaryView.FormatInt);
			AddStatusTableRow("Knockouts",			    payCalc2,	  "Knockouts",			 TourneyStatusSummaryView.FormatInt);
			AddStatusTableRow("Players Remaining",		gameStatus,   "PlayersRemaining",			 TourneyStatusSummaryView.FormatInt);
			AddStatusSeparatorRow();
			AddStatusTableRow("Level",			        blindsModel,  "CurrentLevel",				 TourneyStatusSummaryView.FormatInt);
			AddStatusTableRow("Blinds",			        blindsModel,  "CurrentBlindsSingleLine");
			AddStatusTableRow("Chips in Play",			gameStatus,   "TotalChipsInPlayString");
			AddStatusTableRow("Average Chip Stack",		gameStatus,   "AverageChipStackString");
			AddStatusSeparatorRow();
			AddStatusTableRow("Buy-in Amount",			payCalc2,	  "BuyinAmount",		 TourneyStatusSummaryView.FormatMoneyAmount);
			AddStatusTableRow("Rebuy Amount",			payCalc2,	  "RebuyAmount",			 stackSizes, "RebuysAvailable", TourneyStatusSummaryView.FormatMoneyAmount);
			AddStatusTableRow("Add-on Amount",			payCalc2,	  "AddOnAmount",			 stackSizes, "AddOnsAvailable", TourneyStatusSummaryView.FormatMoneyAmount);
			AddStatusTableRow("Extra Amount",			payCalc2,	  "ExtraAmount",			 payCalc2, "ShowExtras", TourneyStatusSummaryView.FormatMoneyAmount);
			AddStatusTableRow("Bounty Amount",			payCalc2,	  "BountyAmount",			 payCalc2, "ShowBounties",    TourneyStatusSummaryView.FormatMoneyAmount);
			AddStatusSeparatorRow();
			AddStatusTableRow("Buy-ins Total",			payCalc2,	  "TotalBuyins",		 TourneyStatusSummaryView.FormatMoneyAmount);
			AddStatusTableRow("Rebuys Total",			payCalc2,	  "TotalRebuys",			 stackSizes,   "RebuysAvailable",    TourneyStatusSummaryView.FormatMoneyAmount);
			AddStatusTableRow("Add-ons Total",			payCalc2,	  "TotalAddOns",			 stackSizes,   "AddOnsAvailable",    TourneyStatusSummaryView.FormatMoneyAmount);
			AddStatusTableRow("Extras Total",			payCalc2,	  "TotalExtras",			 payCalc2, "ShowExtras", TourneyStatusSummaryView.FormatMoneyAmount);
			// Shown only while SubtractBounties is true, and hidden again when the pool is zero
			// because the formatter returns null for zero.
			AddStatusTableRow("Bounties Total",			payCalc2,	  "BountyPool",				 payCalc2,   "SubtractBounties",    TourneyStatusSummaryView.FormatNegativeMoneyAmountNonZeroOnly);
			AddStatusTableRow("Table Fees",				payCalc2,	  "TableFees",				 payCalc2,   "ShowTableFees",      TourneyStatusSummaryView.FormatNegativeMoneyAmount);
			// Guaranteed and Overlay share one show flag, so they always appear or disappear
			// together.
			AddStatusTableRow("Guaranteed",				payCalc2,	  "PrizePoolGuaranteed",		 payCalc2   ,"ShowPrizePoolGuaranteed", TourneyStatusSummaryView.FormatMoneyAmount);
			AddStatusTableRow("Overlay",				payCalc2,	  "PrizePoolOverlay",		 payCalc2   ,"ShowPrizePoolGuaranteed", TourneyStatusSummaryView.FormatMoneyAmount);
			AddStatusSeparatorRow();
		}

		/// <summary>
		/// The history view uses the PresentOnly and NonZeroOnly formatters for optional figures,
		/// so missing or zero values hide their rows instead of showing blanks. Here nameof keeps
		/// the property names checked at compile time.
		/// </summary>
		private void InitialiseForGameHistoryData(GameHistoryData gameData, bool showFullData)
		{
			_gameData	   = gameData;
			_playerEntries = gameData.PlayerEntries;

			CreateView();

			// Must come after CreateView, which resets both sizes to the default, and before the
			// first row is added, because AddTableRow reads these fields when it builds each row.
			LabelFontSize = XFont.DefaultFont.Size * 0.85f;
			ValueFontSize = XFont.DefaultFont.Size * 0.85f;

			// With showFullData false, the times, knockouts, level, blinds and chips rows are
			// never created, so Refresh has nothing to hide for them.
			if (showFullData)
			{
				AddStatusSeparatorRow();
				AddStatusTableRow("Start Time",             gameData, nameof(GameHistoryData.GameStarted		   ), TourneyStatusSummaryView.FormatShortTime);
				AddStatusTableRow("End Time",               gameData, nameof(GameHistoryData.LastUpdated		   ), TourneyStatusSummaryView.FormatShortTimeNonMinDateOnly);
			}
			AddStatusSeparatorRow();
			AddStatusTableRow("Entries",                    gameData, nameof(GameHistoryData.EntryCount			   ), TourneyStatusSummaryView.FormatInt);
			AddStatusTableRow("Early Birds",                gameData, nameof(GameHistoryData.EarlyBirdCount		   ), TourneyStatusSummaryView.FormatIntPresentOnly);
			AddStatusTableRow("Rebuys",                     gameData, nameof(GameHistoryData.RebuyCount			   ), TourneyStatusSummaryView.FormatIntPresentOnly);
			AddStatusTableRow("Add-ons",                    gameData, nameof(GameHistoryData.AddOnCount			   ), TourneyStatusSummaryView.FormatIntPresentOnly);
			AddStatusTableRow("Extras",                     gameData, nameof(GameHistoryData.ExtrasCount			   ), TourneyStatusSummaryView.FormatIntPresentOnly);
			AddStatusTableRow("Bounties",                   gameData, nameof(GameHistoryData.BountyCount			   ), TourneyStatusSummaryView.FormatIntPresentOnly);
			if (showFullData)
			AddStatusTableRow("Knockouts",                  gameData, nameof(GameHistoryData.KnockoutCount		   ), TourneyStatusSummaryView.FormatIntPresentOnly);
			if (showFullData)
			{
				AddStatusSeparatorRow();
				AddStatusTableRow("Last Level",				gameData, nameof(GameHistoryData.LastLevel			   ), TourneyStatusSummaryView.FormatInt);
				AddStatusTableRow("Last Blinds",			gameData, nameof(GameHistoryData.LastBlinds			   ));
				AddStatusTableRow("Chips in Play",			gameData, nameof(GameHistoryData.TotalChipsInPlay	   ), TourneyStatusSummaryView.FormatIntPresentOnly);
			}
			AddStatusSeparatorRow();
			AddStatusTableRow("Buy-in Amount",				gameData, nameof(GameHistoryData.BuyinAmount		   ), TourneyStatusSummaryView.FormatMoneyAmount);
			AddStatusTableRow("Rebuy Amount",				gameData, nameof(GameHistoryData.RebuyAmount		   ), TourneyStatusSummaryView.FormatMoneyAmountPresentOnly);
			AddStatusTableRow("Add-on Amount",				gameData, nameof(GameHistoryData.AddOnAmount		   ), TourneyStatusSummaryView.FormatMoneyAmountPresentOnly);
			AddStatusTableRow("Extra Amount",				gameData, nameof(GameHistoryData.ExtraAmount		   ), TourneyStatusSummaryView.FormatMoneyAmountPresentOnly);
			AddStatusTableRow("Bounty Amount",				gameData, nameof(GameHistoryData.BountyAmount		   ), TourneyStatusSummaryView.FormatMoneyAmountPresentOnly);
			AddStatusSeparatorRow();
			AddStatusTableRow("Buy-ins Total",				gameData, nameof(GameHistoryData.TotalBuyins		   ), TourneyStatusSummaryView.FormatMoneyAmount);
			AddStatusTableRow("Rebuys Total",				gameData, nameof(GameHistoryData.TotalRebuys		   ), TourneyStatusSummaryView.FormatMoneyAmountPresentOnly);
			AddStatusTableRow("Add-ons Total",				gameData, nameof(GameHistoryData.TotalAddOns		   ), TourneyStatusSummaryView.FormatMoneyAmountPresentOnly);
			AddStatusTableRow("Extras Total",				gameData, nameof(GameHistoryData.TotalExtras		   ), TourneyStatusSummaryView.FormatMoneyAmountPresentOnly);
			AddStatusTableRow("Bounties Total",				gameData, nameof(GameHistoryData.TotalSubtractBounties ), TourneyStatusSummaryView.FormatNegativeMoneyAmountNonZeroOnly);
			AddStatusTableRow("Table Fees",					gameData, nameof(GameHistoryData.TableFees			   ), TourneyStatusSummaryView.FormatNegativeMoneyAmountNonZeroOnly);
			AddStatusTableRow("Guaranteed",					gameData, nameof(GameHistoryData.PrizePoolGuaranteed   ), TourneyStatusSummaryView.FormatMoneyAmountPresentOnly);
			AddStatusTableRow("Overlay",					gameData, nameof(GameHistoryData.PrizePoolOverlay	   ), TourneyStatusSummaryView.FormatMoneyAmountPresentOnly);
			AddStatusSeparatorRow();
		}

		/// <summary>
		/// Sets up the outer single-column layout: header at row 0, status table at row 1, prizes
		/// at row 2 and player entries at row 3.
		/// </summary>
		private void CreateView()
		{
			WidthFillParent     = true;

			DefaultCellAlignment = XContentAlignment.MiddleCenter;

			LabelFontSize = XFont.DefaultFont.Size;
			ValueFontSize = XFont.DefaultFont.Size;

			// Fills _dataHeaderLayout, which the SetCellView call below places at row 0, so it has
			// to run first.
			CreateDateTitleHeader();

			_rowData = new List<StatusRowData>();

			
			// The prizes and player-entries tables get a top and bottom border with vertical
			// margins, which visually separates them from the status table above.
			_prizesTable = new XTableLayoutView();
			_prizesTable.Margins   = new XThickness(0, 6, 0, 6);
			_prizesTable.Borders   = new XThickness(0, 1, 0, 1);
			_prizesTable.BorderColor = Theme.MainBorderColor;

			_statusTable = new XTableLayoutView();
			_statusTable.SetColumnWidths(-1f, -2f);

			_playerEntriesTable = new XTableLayoutView();
			_playerEntriesTable.Margins    = new XThickness(0, 6, 0, 6);
			_playerEntriesTable.Borders    = new XThickness(0, 1, 0, 1);
			_playerEntriesTable.BorderColor = Theme.MainBorderColor;

			// Cell[Row, Column]
			SetCellView(0, 0, _dataHeaderLayout);
			SetCellView(1, 0, _statusTable);
			SetCellView(2, 0, _prizesTable);
			SetCellView(3, 0, _playerEntriesTable);
		}

		/// <summary>
		/// A DateTime.MinValue time is treated as a tournament that has not started. Any
		/// non-DateTime input gives an empty string, so the row stays visible but blank.
		/// </summary>
		public static object? FormatShortTime(object? obj)
		{
			if (obj != null && obj is DateTime time)
			{
				if (time == DateTime.MinValue)
				{
					return "(Not Started)";
				}

				return time.ToShortTimeString();
			}

			return "";
		}

		/// <summary>
		/// Returns null for MinValue or a non-DateTime, which makes UpdateStatusRows hide the row
		/// instead of showing placeholder text.
		/// </summary>
		public static object? FormatShortTimeNonMinDateOnly(object? obj)
		{
			if (obj != null && obj is DateTime time)
			{
				if (time == DateTime.MinValue)
				{
					return null;
				}

				return time.ToShortTimeString();
			}

			return null;
		}

		/// <summary>
		/// Formats int or long with group separators from the current culture, so 12345 becomes
		/// "12,345" under en-US. Null and other types give "", which keeps the row visible with no
		/// text.
		/// </summary>
		public static object? FormatInt(object? obj)
		{
			if (obj == null)
			{
				return "";
			}
			
			if (obj is int i)
			{
				return i.ToString("N0");
			}

			if (obj is long l)
			{
				return l.ToString("N0");
			}

			return "";
		}

		/// <summary>
		/// Same formatting as FormatInt, but null and unrecognised types return null, which hides
		/// the row.
		/// </summary>
		public static object? FormatIntPresentOnly(object? obj)
		{
			if (obj == null)
			{
				return null;
			}

			if (obj is int i)
			{
				return i.ToString("N0");
			}

			if (obj is long l)
			{
				return l.ToString("N0");
			}

			return null;
		}

		/// <summary>
		/// Handles whole-number and two-decimal XDecimal values as well as int and long. Anything
		/// else yields "", so the row still shows.
		/// </summary>
		public static object? FormatMoneyAmount(object? obj)
		{
			if (obj == null)
			{
				return "";
			}
			
			if (obj is int i)
			{
				return i.ToString("N0");
			}

			if (obj is long l)
			{
				return l.ToString("N0");
			}

			if (obj is XDecimal<XLib.DecimalParams0> d0)
			{
				return d0.ToFormattedString(false);
			}
			
			if (obj is XDecimal<XLib.DecimalParams2> d2)
			{
				return d2.ToFormattedString(false);
			}

			return "";
		}

		/// <summary>
		/// Null-returning variant of FormatMoneyAmount, used for optional money rows that should
		/// disappear when the source value is absent.
		/// </summary>
		public static object? FormatMoneyAmountPresentOnly(object? obj)
		{
			if (obj == null)
			{
				return null;
			}
			
			if (obj is int i)
			{
				return i.ToString("N0");
			}

			if (obj is long l)
			{
				return l.ToString("N0");
			}

			if (obj is XDecimal<XLib.DecimalParams0> d0)
			{
				return d0.ToFormattedString(false);
			}
			
			if (obj is XDecimal<XLib.DecimalParams2> d2)
			{
				return d2.ToFormattedString(false);
			}

			return null;
		}


		/// <summary>
		/// Shows deductions as negative figures: an int 250 becomes "-250" and a long 1500 becomes
		/// "-1,500" under en-US. Unlike the other non-PresentOnly formatters, null and unknown
		/// types return null here, which hides the row.
		/// </summary>
		public static object? FormatNegativeMoneyAmount(object? obj)
		{
			if (obj == null)
			{
				return null;
			}
			
			if (obj is int i)
			{
				return (-i).ToString("N0");
			}

			if (obj is long l)
			{
				return (-l).ToString("N0");
			}

			if (obj is XDecimal<XLib.DecimalParams0> d0)
			{
				// The XDecimal values are negated by subtracting them from 0L, so the value keeps
				// its decimal scale.
				return (0L - d0).ToFormattedString(false);
			}
			
			if (obj is XDecimal<XLib.DecimalParams2> d2)
			{
				return (0L - d2).ToFormattedString(false);
			}

			return null;
		}

		/// <summary>
		/// Like FormatNegativeMoneyAmount, but a zero of any supported type returns null, so a
		/// bounty or fee row with nothing deducted is hidden instead of reading "0".
		/// </summary>
		public static object? FormatNegativeMoneyAmountNonZeroOnly(object? obj)
		{
			if (obj == null)
			{
				return null;
			}
			
			if (obj is int i)
			{
				return (i != 0 ? (-i).ToString("N0") : null);
			}

			if (obj is long l)
			{
				return (l != 0 ? (-l).ToString("N0") : null);
			}

			if (obj is XDecimal<XLib.DecimalParams0> d0)
			{
				return (d0 != 0L ? (0L - d0).ToFormattedString(false) : null);
			}
			
			if (obj is XDecimal<XLib.DecimalParams2> d2)
			{
				return (d2 != 0L ? (0L - d2).ToFormattedString(false) : null);
			}

			return null;
		}

		/// <summary>
		/// These three overloads only differ in which StatusRowData fields they leave null; every
		/// path ends in the StatusRowData overload below.
		/// </summary>
		private void AddStatusTableRow(string labelText, XObject? valueSourceObject, string valueSourceProperty)
		{
			AddStatusTableRow(new StatusRowData(labelText, valueSourceObject, valueSourceProperty, null, null, null));
		}

		private void AddStatusTableRow(string labelText, XObject? valueSourceObject, string valueSourceProperty, Func<object?, object?> valueConverter)
		{
			AddStatusTableRow(new StatusRowData(labelText, valueSourceObject, valueSourceProperty, null, null, valueConverter));
		}

		private void AddStatusTableRow(string labelText, XObject? valueSourceObject, string valueSourceProperty, XObject? showSourceObject, string? showSourceProperty, Func<object?, object?>? valueConverter)
		{
			AddStatusTableRow(new StatusRowData(labelText, valueSourceObject, valueSourceProperty, showSourceObject, showSourceProperty, valueConverter));
		}

		/// <summary>
		/// The value view starts empty and right-aligned; its text is filled by UpdateStatusRows on
		/// the next Refresh.
		/// </summary>
		private void AddStatusTableRow(StatusRowData rowData)
		{
			(rowData.LabelView, rowData.TextView) = AddTableRow(_statusTable!, rowData.LabelText, "", XContentAlignment.MiddleRight);
			_rowData.Add(rowData);
		}

		private void AddStatusSeparatorRow()
		{
			AddTableSeparatorRow(_statusTable!);
		}

		/// <summary>
		/// Appends a label/value pair as a new row at the table's current RowCount, so rows appear
		/// in call order. Both views get 8-unit horizontal padding, and the label is always
		/// right-aligned.
		/// </summary>
		private (XTextView labelView, XTextView textView) AddTableRow(XTableLayoutView table, string labelText, string text, XContentAlignment textAlignment)
		{
			XThickness txtMargins = new XThickness(8, 0);

			XTextView labelView = new XTextView(labelText);
			labelView.FontSize	= LabelFontSize; 
			labelView.Padding		= txtMargins;
			labelView.TextAlign	= XContentAlignment.MiddleRight;

			XTextView textView	 = new XTextView(text);
			textView.Padding	 = txtMargins;
			textView.FontSize	 = ValueFontSize; 
			textView.TextAlign	 = textAlignment;

			int row = table.RowCount;

			table.SetCellView(row, 0, labelView);
			table.SetCellView(row, 1, textView);

			return (labelView, textView);
		}

		/// <summary>
		/// Puts a theme divider in both columns so the separator spans the full row width.
		/// </summary>
		private void AddTableSeparatorRow(XTableLayoutView table)
		{
			int row = table.RowCount;

			table.SetCellView(row, 0, Theme.Divider());
			table.SetCellView(row, 1, Theme.Divider());
		}

		/// <summary>
		/// Layout is suspended while all four sections are rebuilt and resumed once at the end, so
		/// the control lays out once per refresh rather than after each change.
		/// </summary>
		public void Refresh()
		{
			SuspendLayout();

			UpdateDateTitleHeader();
			UpdateStatusRows();
			UpdatePrizesTable();
			UpdatePlayerEntriesTable();

			ResumeLayout();
		}

		private void CreateDateTitleHeader()
		{
			// Start
			_txtGameStart = new XTextView();
			_txtGameStart.BoldFont	= true;
			_txtGameStart.WidthFillParent = true;
			_txtGameStart.TextAlign	= XContentAlignment.MiddleCenter;

			// Title
			_txtGameTitle = new XTextView();
			_txtGameTitle.WidthFillParent	= true;
			_txtGameTitle.TextAlign			= XContentAlignment.MiddleCenter;

			_dataHeaderLayout				= new XTableLayoutView();
			_dataHeaderLayout.Padding		= new XThickness(6, 0);
			_dataHeaderLayout.Add(_txtGameStart);
			_dataHeaderLayout.Add(_txtGameTitle);
		}

		/// <summary>
		/// The live model takes priority when both sources could be checked. The title is wrapped
		/// in quotes and hidden when the name is null or empty, so an unnamed schedule does not
		/// show a bare pair of quotes.
		/// </summary>
		private void UpdateDateTitleHeader()
		{
			if (_blindsModel != null)
			{
				if (_txtGameStart != null)
				{
					if (_blindsModel.TournamentStartLocalDateTime == DateTime.MinValue)
					{
						_txtGameStart.Text = "Not Started";
					}
					else
					{
						_txtGameStart.Text = _blindsModel.TournamentStartLocalDateTime.ToLongDateStringWithDayOfWeek();
					}
				}

				if (_txtGameTitle != null)
				{
					_txtGameTitle.Text		 = $"\"{_blindsModel.BlindSchedule.Name}\"";
					_txtGameTitle.Visible	 = !string.IsNullOrEmpty(_blindsModel.BlindSchedule.Name);
				}
			}
			else
			if (_gameData != null)
			{
				if (_txtGameStart != null)
				{
					if (_gameData.GameStarted == DateTime.MinValue)
					{
						_txtGameStart.Text	= "Not Started";
					}
					else
					{
						_txtGameStart.Text	= _gameData.GameStarted.ToLongDateStringWithDayOfWeek();
					}
				}

				if (_txtGameTitle != null)
				{
					_txtGameTitle.Text		= $"\"{_gameData.GameTitle}\"";
					_txtGameTitle.Visible	= !string.IsNullOrEmpty(_gameData.GameTitle);
				}
			}
		}


		/// <summary>
		/// Walks the registered rows and decides each one's visibility and text from its current
		/// source values.
		/// </summary>
		private void UpdateStatusRows()
		{
			int rowCount = _rowData.Count;

			for (int i = 0; i < rowCount; ++i)
			{
				StatusRowData rowData = _rowData[i];
				// Early-bird rows are found by property name, covering the live name "EarlyBirds"
				// and the history name "EarlyBirdCount". Renaming either property would stop this
				// feature check from hiding them.
				bool showSourceEarlyBirdsOrEarlyBireCount = rowData.ValueSourceProperty == "EarlyBirds" || rowData.ValueSourceProperty == "EarlyBirdCount";

				// A row is hidden when its show flag reads false (false is passed as the default),
				// or when it is an early-bird row and the user lacks that feature; in either case
				// the value is not read at all.
				if ((rowData.ShowSourceObject != null && !rowData.ShowSourceObject.BoolProperty(rowData.ShowSourceProperty!, false)) || (showSourceEarlyBirdsOrEarlyBireCount && !AppConfig.UserHasFeatureEarlyBirds))
				{
					rowData.LabelView!.Visible = false;
					rowData.TextView! .Visible = false;
				}
				else
				{
					// The value is fetched by property name on every refresh, so rows track the
					// source objects without holding any cached values.
					object? value		= rowData.ValueSourceObject!.GetProperty(rowData.ValueSourceProperty!);
					string? valueText	= rowData.ValueConverter != null ? rowData.ValueConverter(value)?.ToString() : value?.ToString() ?? "";
				
					// A null from the converter is the signal to hide: for example,
					// FormatIntPresentOnly returning null for a missing count hides both label and
					// value.
					if (valueText == null)
					{
						rowData.LabelView!.Visible = false;
						rowData.TextView! .Visible = false;
					}
					else
					{
						rowData.LabelView!.Visible = true;
						rowData.TextView! .Visible = true;
						rowData.TextView! .Text = valueText;
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the prize table on every refresh. If there are no prizes the whole table is
		/// hidden; otherwise it lists an optional bounty pool, then the prize pool with a light
		/// divider under it, then each prize.
		/// </summary>
		private void UpdatePrizesTable()
		{
			// Cleared first because AddTableRow appends at RowCount, and without this each refresh
			// would add duplicate rows.
			_prizesTable!.Clear();

			XDecimal<DecimalParams2>  prizePool, bountyPool;
			XDecimal<DecimalParams2>[]? prizeList;

			if (_blindsModel != null)
			{
				prizePool  = _blindsModel.PayoutCalculatorModel.PrizePool;
				prizeList  = _blindsModel.PayoutCalculatorModel.PrizeArray.ToArray();
				bountyPool = _blindsModel.PayoutCalculatorModel.BountyPool;
			}
			else
			{
				prizePool	= _gameData!.PrizePool;
				prizeList	= _gameData!.PrizeList.ToArray();
				bountyPool	= _gameData!.BountyPool;
			}

			if (prizeList == null || prizeList.Length == 0)
			{
				_prizesTable.Visible = false;
				return;
			}

			// The bounty pool row appears only when the pool is above zero.
			if (bountyPool > 0L)
			{
				AddTableRow(_prizesTable!, "Bounty Pool", FormatMoneyAmount(bountyPool).ToString()!, XContentAlignment.MiddleRight);
			}

			(XTextView labelView, XTextView textView) tableRow = AddTableRow(_prizesTable!, "Prize Pool", FormatMoneyAmount(prizePool).ToString()!, XContentAlignment.MiddleRight);
			// The divider goes on both cells so the line spans the full row and separates the pool
			// total from the prize list.
			Theme2.ApplyLightDividerBelow(tableRow.labelView);
			Theme2.ApplyLightDividerBelow(tableRow.textView);

			int					prizeCount = prizeList.Length;

			// Prizes are labelled from 1: a three-element list gives "Prize 1", "Prize 2" and
			// "Prize 3" in list order.
			for (int i = 0; i < prizeCount; ++i)
			{
				AddTableRow(_prizesTable!, "Prize " + (i + 1), FormatMoneyAmount(prizeList[i]).ToString()!, XContentAlignment.MiddleRight);
			}

			_prizesTable.Visible = true;
		}

		
		/// <summary>
		/// Lists entered players in tourney order, with a finish status in column 0 and the name in
		/// column 1, and adds a smaller "KO'd by" line under anyone knocked out.
		/// </summary>
		private void UpdatePlayerEntriesTable()
		{
			_playerEntriesTable!.Clear();

			// We need player entries here for player names and what not.
			if (_blindsModel?.PlayerTrackingUsesDatabase == false)
			{
				// This exit applies only to a live model that does not use the database. With
				// _blindsModel null, the null-conditional comparison is false, so the history view
				// always continues.
				return;
			}

			List<PlayerEntry>	playerEntries		= _playerEntries.OwnSafeCopy();

			// No player entries, no output for table.
			if (playerEntries.Count == 0)
			{
				return;
			}

			// Sorted before display, so the table order comes from PlayerEntry.SortTourneyOrder
			// rather than from the source order.
			playerEntries.Sort(PlayerEntry.SortTourneyOrder);

			var isFirstRow = true;

			for (int i = 0; i < playerEntries.Count; ++i)
			{
				PlayerEntry playerEntry = playerEntries[i];

				// Entries that have not entered the tournament are skipped and do not clear
				// isFirstRow, so the first visible entry still gets no top border.
				if (!playerEntry.HasEnteredTournament)
				{
					continue;
				}

				int row = _playerEntriesTable!.RowCount;

				// A player counts as knocked out exactly when a knocker's display name is present.
				// An empty name counts as still in.
				bool wasKnockedOut = !string.IsNullOrEmpty(playerEntry.KnockedOutByPlayerDisplayName);

				// Knocked-out rows get no bottom padding, so the "KO'd by" line below them sits
				// close to the name.
				XTextView finishView = CreateEntryTextView(null, !wasKnockedOut, false);
				finishView.TextAlign = XContentAlignment.MiddleRight;

				// FinishPosition 1 shows "Winner", 4 shows "Finished 4", and 0 or a negative value
				// shows "Playing".
				if (playerEntry.FinishPosition == 1)
				{
					finishView.Text = "Winner";
				}
				else
				if (playerEntry.FinishPosition > 0)
				{
					finishView.Text = $"Finished {playerEntry.FinishPosition}";
				}
				else
				{
					finishView.Text = "Playing";
				}

				XTextView playerView = CreateEntryTextView(playerEntry.DisplayName, !wasKnockedOut, false);

				_playerEntriesTable.SetCellView(row, 0, finishView);
				_playerEntriesTable.SetCellView(row, 1, playerView);

				if (wasKnockedOut)
				{
					XTextView koView = CreateEntryTextView($"KO'd by {playerEntry.KnockedOutByPlayerDisplayName}", true, true);
					// The KO line takes the next row in column 1 only; the next entry then starts
					// at RowCount, which already counts this extra row.
					row++;

					_playerEntriesTable.SetCellView(row, 1,	koView, XContentAlignment.MiddleLeft);
				}

				// Cleared after the first shown entry so that CreateEntryTextView, which captures
				// this variable, draws a top border on every later entry's views.
				isFirstRow = false;
			}

			// Column widths are set after the rows are filled, with the same arguments as the
			// status table.
			_playerEntriesTable.SetColumnWidths(-1f, -2f);

			// The local function reads isFirstRow at call time, so its border choice depends on
			// where the loop currently is. The smaller style is for KO lines: 90% font and no top
			// padding, with no bold and no border.
			XTextView CreateEntryTextView(string? text = null, bool bottomMargin = true, bool smaller = false)
			{
				XTextView view = new XTextView(text);
				view.WordWrap	= false;
				view.MarginsAll	= 0;
				view.Padding	= new XThickness(9, 6, 9, bottomMargin ? 6 : 0);

				if (smaller)
				{
					view.FontSize *= 0.9f;
					view.Padding	= view.Padding.WithTopSetTo(0);
				}
				else
				{
					view.BoldFont = true;

					if (!isFirstRow)
					{
						view.Borders	 = new XThickness(0, 1, 0, 0);
						view.BorderColor = Theme.LightBorderColor;
					}
				}

				return view;
			}
		}
	}
}
