/*
 * Builds a summary view of a tournament by stacking a two-column status table, a prize table and a
 * player list as rows of this table layout. Each public constructor takes either a live blinds
 * model or a saved game history record and sets only that one source, so the update methods branch
 * on which field is non-null. Both go through the private constructor, which creates the three
 * inner tables and stores the player entries. Each status row is bound to a source object and
 * property name through StatusRowData. Values appear only when Refresh runs: it re-reads every
 * bound property, hides rows that come out empty or whose show flag is false, and rebuilds the
 * prize and player tables from scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.Status
{
    public partial class TourneyStatusSummaryView : XTableLayoutView
    {
        /// <summary>
        /// Shared setup for both constructors; the font sizes set here are the live-model defaults,
        /// which InitUsingHistoryFileData replaces before it adds any rows.
        /// </summary>
        private TourneyStatusSummaryView(XCollection<PlayerEntry> playerEntries)
        {
            WidthFillParent = true;
            DefaultCellAlignment = XContentAlignment.MiddleCenter;

            _playerEntries = playerEntries;
            _rowData = new List<StatusRowData>();

            _prizesTable = new XTableLayoutView
            {
                Margins = new XThickness(0, 6, 0, 6),
                Borders = new XThickness(0, 1, 0, 1),
                BorderColor = Theme.MainBorderColor
            };

            _statusTable = new XTableLayoutView();

            _playerEntriesTable = new XTableLayoutView
            {
                Margins = new XThickness(0, 6, 0, 6),
                Borders = new XThickness(0, 1, 0, 1),
                BorderColor = Theme.MainBorderColor
            };

            LabelFontSize = XFont.DefaultFont.Size;
            // Values are drawn 10% larger than their labels in the live view.
            ValueFontSize = XFont.DefaultFont.Size * 1.1f;
        }

        public TourneyStatusSummaryView(XBlindsModel blindsModel) : this(blindsModel.GameStatus.PlayerEntries)
        {
            _blindsModel = blindsModel;
            // Must run after _blindsModel is assigned, because it reads GameStatus and PayCalc
            // from it.
            InitUsingBlindsModel();
            SetCellView(0, 0, _statusTable);
            SetCellView(1, 0, _prizesTable);
            SetCellView(2, 0, _playerEntriesTable);
        }

        public TourneyStatusSummaryView(Models.GameHistoryFile.Data data) : this(data.PlayerEntries)
        {
            _data = data;
            InitUsingHistoryFileData();
            // The history header takes row 0, which pushes the other three tables down one row
            // compared with the live layout.
            SetCellView(0, 0, _dataHeaderLayout);
            SetCellView(1, 0, _statusTable, XContentAlignment.MiddleCenter);
            SetCellView(2, 0, _prizesTable, XContentAlignment.MiddleCenter);
            SetCellView(3, 0, _playerEntriesTable, XContentAlignment.MiddleCenter);
        }

        public void Refresh()
        {
            // Refresh is the only place the status values, prizes and player rows are filled;
            // until it is first called the status rows show empty text.
            SuspendLayout();
            UpdateDataHeader();
            UpdateStatusRows();
            UpdatePrizesTable();
            UpdatePlayerEntriesTable();
            ResumeLayout();
        }

        /*=========================================================================================
         * INITIALIZATION
         */

        private void InitUsingBlindsModel()
        {
            var gameStatus = _blindsModel.GameStatus;
            var stackSizes = gameStatus.StackSizes;
            var payCalc = gameStatus.PayCalc;

            // Separator rows are never added to _rowData, so UpdateStatusRows never hides them,
            // even when every row in a group is hidden.
            AddStatusSeparatorRow();

            AddStatusRow(new StatusRowData("Entries", payCalc, "Players", valueConverter: FormatInt));
            // Rows given a second object and property are hidden whenever that boolean property is
            // false; here Early Birds shows only while stackSizes.EarlyBirdsAvailable is true.
            AddStatusRow(new StatusRowData("Early Birds", payCalc, "EarlyBirds", stackSizes, "EarlyBirdsAvailable", FormatInt));
            AddStatusRow(new StatusRowData("Bounties", payCalc, "BountiesUser", payCalc, "ShowBounties", FormatInt));
            AddStatusRow(new StatusRowData("Rebuys", payCalc, "Rebuys", stackSizes, "RebuysAvailable", FormatInt));
            AddStatusRow(new StatusRowData("Add-ons", payCalc, "AddOns", stackSizes, "AddOnsAvailable", FormatInt));
            AddStatusRow(new StatusRowData("Knockouts", payCalc, "Knockouts", valueConverter: FormatInt));
            AddStatusRow(new StatusRowData("Extras", payCalc, "Extras", payCalc, "ShowExtras", FormatInt));

            AddStatusSeparatorRow();

            // FormatRemainingPlayers returns null once one or no players remain, which hides this
            // row.
            AddStatusRow(new StatusRowData("Players Remaining", gameStatus, "PlayersRemaining", valueConverter: FormatRemainingPlayers));

            AddStatusSeparatorRow();

            AddStatusRow(new StatusRowData("Chips in Play", gameStatus, "TotalChipsInPlayString"));
            AddStatusRow(new StatusRowData("Average Chip Stack", gameStatus, "AverageChipStackString"));

            AddStatusSeparatorRow();
        }

        /// <summary>
        /// Returns a string only for a long above one, e.g. 12 gives "12" and 1234 gives "1,234"
        /// with the current culture's separator; 1, 0, negatives and non-long values give null,
        /// which UpdateStatusRows treats as empty.
        /// </summary>
        public static object FormatRemainingPlayers(object obj)
        {
            if (obj is long value) {
                if (value > 1) {
                    return value.ToString("N0");
                }
            }

            return null;
        }

        private void InitUsingHistoryFileData()
        {
            // Create game history header here rather than generically
            _txtGameStart = new XTextView {BoldFont = true, WidthFillParent = true, TextAlign = XContentAlignment.MiddleCenter};
            _txtGameTitle = new XTextView {WidthFillParent = true, TextAlign = XContentAlignment.MiddleCenter};
            _dataHeaderLayout = new XTableLayoutView();
            _dataHeaderLayout.Add(_txtGameStart);
            _dataHeaderLayout.Add(_txtGameTitle);

            _statusTable.SetColumnWidths(new[] {-1f, -2f});

            // Both sizes must be lowered before the first AddStatusRow, because AddTableRow copies
            // them into each view when it creates it.
            LabelFontSize = XFont.DefaultFont.Size * 0.85f;
            ValueFontSize = XFont.DefaultFont.Size * 0.85f;

            AddStatusSeparatorRow();

            // A non-DateTime value formats to an empty string, which hides the row.
            AddStatusRow(new StatusRowData("Started", _data, "GameStarted", valueConverter: FormatShortDateTime));
            AddStatusRow(new StatusRowData("Ended", _data, "LastUpdated", valueConverter: FormatShortDateTime));

            AddStatusSeparatorRow();
            
            AddStatusRow(new StatusRowData("Entries", _data, "EntryCount", valueConverter: FormatInt));
            AddStatusRow(new StatusRowData("Early Birds", _data, "EarlyBirdCount", valueConverter: FormatInt));
            AddStatusRow(new StatusRowData("Bounties", _data, "BountyCount", valueConverter: FormatInt));
            AddStatusRow(new StatusRowData("Rebuys", _data, "RebuyCount", valueConverter: FormatInt));
            AddStatusRow(new StatusRowData("Add-ons", _data, "AddOnCount", valueConverter: FormatInt));
            AddStatusRow(new StatusRowData("Knockouts", _data, "KnockoutCount", valueConverter: FormatInt));
            AddStatusRow(new StatusRowData("Extras", _data, "ExtrasCount", valueConverter: FormatInt));

            AddStatusSeparatorRow();

            AddStatusRow(new StatusRowData("Last Level", _data, "LastLevel", valueConverter: FormatInt));
            AddStatusRow(new StatusRowData("Last Blinds", _data, "LastBlinds"));
            AddStatusRow(new StatusRowData("Chips in Play", _data, "TotalChipsInPlay", valueConverter: FormatInt));

            AddStatusSeparatorRow();
        }

        /// <summary>
        /// Null or any non-DateTime value yields an empty string; a DateTime becomes the current
        /// culture's short date and short time joined by one space.
        /// </summary>
        public static object FormatShortDateTime(object obj)
        {
            return obj == null || !(obj is DateTime value)
                ? ""
                : value.ToShortDateString() + " " + value.ToShortTimeString();
        }

        /// <summary>
        /// Only int and long are formatted, with group separators and no decimals, e.g. 15000 gives
        /// "15,000" in en-US; null and every other type give an empty string, which hides a status
        /// row.
        /// </summary>
        public static object FormatInt(object obj)
        {
            if (obj == null)
                return "";
            if (obj is int i)
                return i.ToString("N0");
            if (obj is long l)
                return l.ToString("N0");
            return "";
        }

        /*=======================================================================================
         * STATUS TABLE
         */

        private partial struct StatusRowData
        {
            /// <summary>
            /// The show source is optional; LabelView and TextView start null and are assigned by
            /// AddStatusRow before the row is stored.
            /// </summary>
            public StatusRowData(string labelText, XObject valueSourceObject, string valueSourceProperty,
                                 XObject showSourceObject = null, string showSourceProperty = null,
                                 Func<object, object> valueConverter = null)
            {
                LabelText = labelText;
                ValueSourceObject = valueSourceObject;
                ValueSourceProperty = valueSourceProperty;
                ShowSourceObject = showSourceObject;
                ShowSourceProperty = showSourceProperty;
                ValueConverter = valueConverter ?? XObject.ValueToString;
                LabelView = null;
                TextView = null;
            }
        }

        private void AddStatusRow(StatusRowData rowData)
        {
            (rowData.LabelView, rowData.TextView) = AddTableRow(_statusTable, rowData.LabelText, "", XContentAlignment.MiddleCenter);
            // StatusRowData is a struct, so the views must be set on this copy before Add; setting
            // them afterwards would leave the stored copy with null views.
            _rowData.Add(rowData);
        }

        private void AddStatusSeparatorRow()
        {
            AddTableSeparatorRow(_statusTable);
        }

        /// <summary>
        /// Appends a row at the table's current RowCount, with the right-aligned label in column 0
        /// and the value in column 1, and returns both views so callers can restyle or update them.
        /// </summary>
        private (XTextView labelView, XTextView valueView) AddTableRow(XTableLayoutView table, string strLabel, string strValue, XContentAlignment valueTextAlign)
        {
            var padding = new XThickness(8, 0);
            var labelView = new XTextView(strLabel) {FontSize = LabelFontSize, Padding = padding, TextAlign = XContentAlignment.MiddleRight};
            var valueView = new XTextView(strValue) {Padding = padding, FontSize = ValueFontSize, TextAlign = valueTextAlign};

            var row = table.RowCount;
            table.SetCellView(row, 0, labelView);
            table.SetCellView(row, 1, valueView);

            return (labelView, valueView);
        }

        private void AddTableSeparatorRow(XTableLayoutView table)
        {
            // Fills both columns so the divider spans the whole width of the table.
            var row = table.RowCount;
            table.SetCellView(row, 0, Theme.Divider());
            table.SetCellView(row, 1, Theme.Divider());
        }

        private void UpdateDataHeader()
        {
            // The live-model view never creates the header text views, so this early return keeps
            // them from being touched while null.
            if (_data == null)
                return;

            // Game History Data
            _txtGameStart.Text = XUtils.ToLongDateStringWithDayOfWeek(_data.GameStarted);
            _txtGameTitle.Text = $"\"{_data.GameTitle}\"";
            // An empty title hides the line instead of showing a bare pair of quotes.
            _txtGameTitle.Visible = !string.IsNullOrEmpty(_data.GameTitle);
        }

        private void UpdateStatusRows()
        {
            for (var i = 0; i < _rowData.Count; i++) {
                // The struct is copied out of the list, but its view fields are references, so
                // changing Visible and Text below affects the views in the table.
                var rowData = _rowData[i];

                // The early-bird row is found by property name in both modes and is also hidden
                // when the user lacks the early-birds feature.
                var isEarlyBirds = rowData.ValueSourceProperty == "EarlyBirds" || rowData.ValueSourceProperty == "EarlyBirdCount";
                if ((rowData.ShowSourceObject != null && !rowData.ShowSourceObject.BoolProperty(rowData.ShowSourceProperty))
                        || (isEarlyBirds && !AppConfig.UserHasFeatureEarlyBirds)) {
                    rowData.LabelView.Visible = false;
                    rowData.TextView.Visible = false;
                    continue;
                }

                // The property is read by name and passed through the row's converter; a null or
                // empty result hides both label and value.
                var strValue = rowData.ValueConverter(rowData.ValueSourceObject.GetProperty(rowData.ValueSourceProperty))?.ToString();
                if (string.IsNullOrEmpty(strValue)) {
                    rowData.LabelView.Visible = false;
                    rowData.TextView.Visible = false;
                    continue;
                }

                rowData.LabelView.Visible = true;
                rowData.TextView.Visible = true;
                rowData.TextView.Text = strValue;
            }
        }

        private void UpdatePrizesTable()
        {
            // The table is cleared on every Refresh, so rows are rebuilt rather than updated.
            _prizesTable.Clear();
            long prizePool;
            int[] prizeArray;

            if (_blindsModel != null) {
                prizePool = _blindsModel.PayoutCalculatorModel.PrizePool;
                prizeArray = _blindsModel.PayoutCalculatorModel.PrizeArray.ToArray();
            }
            else {
                prizePool = _data.PrizePool;
                // A history file without a prize list gives a null array, handled by the check
                // below.
                prizeArray = _data.PrizeList?.ToArray();
            }

            // With no prizes, the whole table is hidden, prize pool row included.
            if (prizeArray == null || prizeArray.Length == 0) {
                _prizesTable.Visible = false;
                return;
            }

            var (labelView, valueView) = AddTableRow(_prizesTable, "Prize Pool", FormatInt(prizePool).ToString(), XContentAlignment.MiddleRight);
            // A light divider under both cells sets the pool apart from the numbered prizes.
            Theme2.ApplyLightDividerBelow(labelView);
            Theme2.ApplyLightDividerBelow(valueView);

            // Prizes are numbered from 1, so an array of {500, 300, 200} gives rows Prize 1 to
            // Prize 3.
            for (var i = 0; i < prizeArray.Length; i++)
                AddTableRow(_prizesTable, "Prize " + (i + 1), FormatInt(prizeArray[i]).ToString(), XContentAlignment.MiddleRight);

            _prizesTable.Visible = true;
        }

        private void UpdatePlayerEntriesTable()
        {
            _playerEntriesTable.Clear();

            var players = _playerEntries.SafeCopy();
            // An empty list shows a single dark divider and returns before column widths are set.
            if (players.Count == 0) {
                _playerEntriesTable.SetCellView(0, 0, Theme2.DarkDivider());
                return;
            }

            // Rows follow PlayerEntry.SortTourneyOrder rather than the collection's own order.
            players.Sort(PlayerEntry.SortTourneyOrder);

            var first = true;
            for (var i = 0; i < players.Count; i++) {
                var pe = players[i];

                // Entries neither in the tournament nor knocked out get no row and leave the first
                // flag unchanged, so the first shown row still has no top border.
                if (!pe.IsInTournament && !pe.IsKnockedOut)
                    continue;

                // Setup the row datum for this player
                var row = _playerEntriesTable.RowCount;
                // Only the first shown row is created without a top border, so the light lines
                // fall between rows.
                var statusView = CreatePlayerEntryTextView(first);
                statusView.TextAlign = XContentAlignment.MiddleRight;
                // FinishPosition 1 shows Winner, 3 shows Finished 3, and 0 or below shows Playing.
                if (pe.FinishPosition == 1) {
                    statusView.Text = "Winner";
                }
                else if (pe.FinishPosition > 0) {
                    statusView.Text = $"Finished {pe.FinishPosition}";
                }
                else {
                    statusView.Text = "Playing";
                }
                var nameView = CreatePlayerEntryTextView(first, pe.DisplayName);
                _playerEntriesTable.SetCellView(row, 0, statusView);
                _playerEntriesTable.SetCellView(row, 1, nameView);

                first = false;
            }

            _playerEntriesTable.SetColumnWidths(new[] {-1f, -2f});
        }

        /// <summary>
        /// Adds a one-unit light top border only when borderAbove is false; the view never wraps
        /// and fills its cell's width.
        /// </summary>
        internal static XTextView CreatePlayerEntryTextView(bool borderAbove, string text = null)
        {
            var view = new XTextView(text) {WordWrap = false, WidthFillParent = true, MarginsAll = 0, Padding = new XThickness(9, 3)};
            if (!borderAbove) {
                view.Borders = new XThickness(0, 1, 0, 0);
                view.BorderColor = Theme.LightBorderColor;
            }

            return view;
        }
    }
}
