/*
 * Builds a settings page with three collapsible sections for seating configuration, seat display
 * options and custom table names, stacked in one vertically scrolling layout. Nearly every control
 * is bound to the shared seating model or to the page model, so edits go straight to those models
 * and the models' values drive what the controls show and whether they are enabled. The
 * constructor only captures the models and the empty page layout. The sections are built later, on
 * first appearance, by marshalling each builder onto the UI thread in turn. The 25 custom
 * table-name rows get their labels and placeholders recomputed whenever the language's table word
 * or the seating model's table index format changes.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Features.Language;
using static BrameVan.BlindsAreUp.Features.Language.LangStrings;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Features.Seating.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney
{
    /// <summary>
    /// Configure Seating page.
    /// </summary>
    public class ConfigSeatingPage : BaseNavPage
    {
        #region Construction / Disposal

        public ConfigSeatingPage(XPageViewType viewType, XPagesViewModel controlsViewModel)
            : base(viewType, controlsViewModel)
        {
            // The page title is set once here; only the custom table-name labels are bound to
            // later language changes.
            this.Title = Lang.ConfigureSeating;

            // Both models are cached because every section builder binds controls to them.
            _seating = controlsViewModel.BlindsModel.Seating;
            _seatingPageModel = controlsViewModel.SeatingPageModel;

            _pageLayout = new XLinearLayoutView();
            // Scrolling lets the three sections, including 25 table-name rows, grow taller than
            // the page.
            _pageLayout.VerticalScrolling = true;
            // This binding is registered before the custom-names section exists. If it fires while
            // _tableNameEditors is still null, the null check in UpdateDefaultTableNames returns
            // early instead of touching missing rows.
            this.Bind(LangStrings.Instance, nameof(LangStrings.seating_table), UpdateDefaultTableNames);

            ContentView = _pageLayout;
        }
        #endregion


        #region Public Methods
        protected override void InitButtonBarButtons()
        {
            // The button is created without its built-in click handler so that this page supplies
            // its own navigation.
            var startSeatingButton = new RunSeatingButton(this.ControlsViewModel, addClickHandler: false);
            startSeatingButton.Click += (_, _) =>
            {
                // This page's navigation entries are cleared before moving to the run-seating
                // page.
                ControlsViewModel.ClearNavigationForPage(PageViewType);
                ControlsViewModel.NavigateTo(XPageViewType.RunSeating);
            };
            // The button stays disabled until the seating model reports SeatingEnabled.
            startSeatingButton.BindEnabledTo(ControlsViewModel.BlindsModel.Seating, nameof(_seating.SeatingEnabled));
            ButtonBar.AddButton(startSeatingButton);
            // The empty spaces fill the remaining button-bar slots so that the single button keeps
            // its position.
            ButtonBar.AddEmptySpace();
            ButtonBar.AddEmptyButtonSpace();
            ButtonBar.AddEmptySpace();
            ButtonBar.AddEmptyNarrowSpace();
        }
        protected override void OnFirstAppearanceBackgroundThread()
        {
            // This runs on a background thread, so each section builder is marshalled to the UI
            // thread and waited for. Waiting keeps the order of the sections in _pageLayout as
            // configuration, display, then custom names.
            XObject.RunOnUIThreadAndWait(AddSection_SeatingConfiguration);
            XObject.RunOnUIThreadAndWait(AddSection_SeatingDisplay);
            XObject.RunOnUIThreadAndWait(AddSection_CustomTableNames);
            // This binding is registered only after AddSection_CustomTableNames has created
            // _tableNameEditors, so a change of index format always finds the rows to relabel.
            this.Bind(_seating, nameof(_seating.TableIndexFormat), UpdateDefaultTableNames);
        }
        #endregion

        #region Private Methods
        void AddSection_SeatingConfiguration()
        {
            // NewExpandablePanelView returns the expander and, through the out parameter, the
            // layout that each block below adds its controls to.
            var expander = NewExpandablePanelView(Lang.Configuration, out var sectionLayout);
            // The header summary flows one way from the page model, while the expanded state is
            // bound both ways so the page model records whether the user opened or closed the
            // section.
            expander.BindOneWayToSource(nameof(expander.SummaryText), _seatingPageModel, nameof(_seatingPageModel.ConfigurationSectionHeaderSummary ));
            expander.BindToSource(nameof(expander.Expanded), _seatingPageModel, nameof(_seatingPageModel.ConfigurationSectionExpanded));

            {
                // [tracking mode seating] Not a seating option - just an advisory of requirements for seating.

                var button = NewScreenButton(Lang.TrackingModeButton, null, onClick: null);
                // The button image comes from the page model, so it follows the current tracking
                // mode.
                button.BindOneWayToSource(nameof(button.Image), _seatingPageModel, nameof(BrameVan.BlindsAreUp.ViewModels.Pages.SeatingPageModel.TrackingModeButtonImage));
                // After the tracking-mode dialog closes, choosing database tracking also switches
                // the seating option on. Other choices leave the option as it was.
                button.Click += async (_, _) =>
                {
                    await ControlsViewModel.ShowPlayerTrackingModeDialogAsync();

                    // If user selected Database Tracking - set seating enabled as default.
                    if (BlindsModel.PlayerTrackingUsesDatabase)
                        _seating.SeatingOptionOn = true;
                };

                var trackingLayout = NewWarningMessage(Lang.TrackingModeSeatingReminder);
                // The warning table holds the message in column 0, and the button is placed beside
                // it in column 1.
                trackingLayout.SetCellView(0, 1, button, XContentAlignment.MiddleRight);
                trackingLayout.SetColumnWidths(-2, -1);
                // The whole warning row, button included, is shown only while the page model's
                // ShowTrackingModeWarning is true.
                trackingLayout.BindVisibleTo(_seatingPageModel, nameof(BrameVan.BlindsAreUp.ViewModels.Pages.SeatingPageModel.ShowTrackingModeWarning));

                sectionLayout.Add(trackingLayout);
            }

            {
                // [seating option on/off switch].

                var checkButton = Theme2.Checkbox(Lang.SeatingOptionEnable, _seating, nameof(_seating.SeatingOptionOn));
                // The checkbox is two-way bound to SeatingOptionOn but can be toggled only while
                // CanEnableSeating is true.
                checkButton.Margins = checkButton.Margins.WithTopSetTo(12).WithBottomSetTo(3);
                checkButton.BindEnabledTo(_seating, nameof(_seating.CanEnableSeating));
                sectionLayout.Add(checkButton);
            }

            {
                // Table count seat count layout.

                var initTables = Theme2.NumericUpDownInt(1, 25, 1, _seating, nameof(_seating.InitialTableCount));
                // The table count spinner ranges from 1 to 25 in steps of 1, and the
                // seats-per-table spinner below ranges from 2 to 12. Both follow the page model's
                // TableSeatDefinitionsEnabled.
                initTables.BindEnabledTo(_seatingPageModel, nameof(_seatingPageModel.TableSeatDefinitionsEnabled));

                var seatsPerTable = Theme2.NumericUpDownInt(2, 12, 1, _seating, nameof(_seating.SeatsPerTable));
                seatsPerTable.BindEnabledTo(_seatingPageModel, nameof(_seatingPageModel.TableSeatDefinitionsEnabled));

                var txtReservedSeatsLabel = Theme.Label(Lang.InitialReservedSeats);
                txtReservedSeatsLabel.Margins = txtReservedSeatsLabel.Margins.WithTopSetTo(10);

                // The label starts empty; its text comes entirely from the page model's
                // ReservedSeatsListText binding.
                var txtReservedSeats = Theme.Label("");
                txtReservedSeats.Margins = txtReservedSeats.Margins.WithLeftSetTo(18).WithTopSetTo(10);
                txtReservedSeats.Padding = txtReservedSeats.Padding.WithLeftSetTo(3);
                txtReservedSeats.BindTextTo(_seatingPageModel, nameof(_seatingPageModel.ReservedSeatsListText));
                txtReservedSeats.BindEnabledTo(_seatingPageModel, nameof(_seatingPageModel.TableSeatDefinitionsEnabled));

                // This is a three-row grid: table count, seats per table, and reserved seats, with
                // labels in column 0 and values in column 1.
                var tableLayout = new XTableLayoutView();
                tableLayout.SetCellView(0, 0, Theme.Label(Lang.InitialTableCount));
                tableLayout.SetCellView(0, 1, initTables);
                tableLayout.SetCellView(1, 0, Theme.Label(Lang.SeatsPerTable));
                tableLayout.SetCellView(1, 1, seatsPerTable);

                tableLayout.SetCellView(2, 0, txtReservedSeatsLabel);
                tableLayout.SetCellView(2, 1, txtReservedSeats);

                tableLayout.SetColumnWidths(-1, -2);
                tableLayout.DefaultCellAlignment = XContentAlignment.MiddleLeft;
                tableLayout.Margins = new XThickness(6,6);
                tableLayout.WidthFillParent = true;
                sectionLayout.Add(tableLayout);
            }

            {
                // Seat re-assignment option.

                var checkButton = Theme.Checkbox(Lang.KeepPlayersInReservedSeats,
                    _seating, nameof(_seating.KeepPlayersInReservedSeats));
                // The reassignment option is editable only while seating is enabled.
                checkButton.BindEnabledTo(_seating, nameof(_seating.SeatingEnabled));
                sectionLayout.Add(checkButton);
            }

            // The balancing-warnings checkbox exists only when the application configuration turns
            // seating warnings on. Otherwise no control is created for that setting.
            if (AppConfig.EnableSeatingWarnings)
            {
                // Warnings option "Show table balancing warning icons"

                var checkButton = Theme.Checkbox(Lang.EnableTableBalancingWarnings,
                    _seating, nameof(_seating.EnableTableBalancingWarnings));
                checkButton.BindEnabledTo(_seating, nameof(_seating.SeatingEnabled));
                sectionLayout.Add(checkButton);
            }

            {
                // Summary info message.

                var txtInfo = new XTextView() { WidthFillParent = true, TextAlign = XContentAlignment.MiddleCenter, Margins = new XThickness(12, 12), ForeColor = Color.Gray };
                txtInfo.FontSize = txtInfo.FontSize * 0.9f;

                // BindAndRunNow applies the current SeatingActive state immediately and again on
                // every change. When inactive, the text is plain and unbordered on a transparent
                // background. When active, it becomes a bordered, padded, light-yellow notice.
                this.BindAndRunNow(_seating, nameof(_seating.SeatingActive), () =>
                {
                    if (!_seating.SeatingActive)
                    {
                        txtInfo.Text = "During play, use the main Seating screen to add more tables up to a maximum of 25 tables.";
                        txtInfo.BordersAll = 0;
                        txtInfo.BackColor = Color.Transparent;
                        txtInfo.Padding = new XThickness(12, 0);
                    }
                    else
                    {
                        txtInfo.Text = "Seating has started: Use the main Seating screen to add more tables up to a maximum of 25 tables.";
                        txtInfo.BordersAll = 1;
                        txtInfo.BackColor = Color.LightYellow;
                        txtInfo.Padding = new XThickness(12, 12);
                    }
                });
                // The divider is added before the info text so that it separates the text from the
                // options above.
                sectionLayout.Add(Theme2.Divider());
                sectionLayout.Add(txtInfo);
            }

            // The expander is appended only after all its content is filled in.
            _pageLayout.Add(expander);
        }
        void AddSection_SeatingDisplay()
        {
            {
                // This is the display section, built from local functions. Its expanded state and
                // summary are bound to the page model the same way as in the configuration
                // section.
                var expander = NewExpandablePanelView(Lang.Display, out var sectionLayout);
                expander.BindToSource(nameof(expander.Expanded), _seatingPageModel, nameof(_seatingPageModel.DisplaySectionExpanded));
                expander.BindOneWayToSource(nameof(expander.SummaryText), _seatingPageModel, nameof(_seatingPageModel.DisplaySectionHeaderSummary));

                // Seat display options.
                sectionLayout.Add(Theme2.Heading(Lang.SeatListSeatListHeading));
                sectionLayout.Add(SeatDisplayOptions(BlindsModel.Seating));

                sectionLayout.Add(Theme2.HeadingDivider(Lang.GenericOptions));

                // Other more general options.
                var otherOptionsGrid = new XTableLayoutView();
                otherOptionsGrid.Margins = new XThickness(3, 3, 0, 0);
                SeatOrderOptions(otherOptionsGrid);
                TableIndexFormat(otherOptionsGrid);
                SeatingTextScrollSpeed(otherOptionsGrid);
                SeatingTextSize(otherOptionsGrid);
                sectionLayout.Add(otherOptionsGrid);

                // Remaining options.
                sectionLayout.Add(ShowFullScreenBeforeStartOfGame());
                sectionLayout.Add(ReplacePreviousNextBlinds());
                sectionLayout.Add(SeatingOutlineText());

                _pageLayout.Add(expander);
            }


            // Local Methods -------------------------------------------

            XView SeatDisplayOptions(SeatingModel n)
            {

                var radOff = Theme2.RadioButton(Lang.SeatDisplayRadioOff);
                var radShowAllSeats = Theme2.RadioButton(Lang.SeatDisplayRadioShowAllSeats);
                var radShowRecent = Theme2.RadioButton(Lang.SeatDisplayRadioShowRecent);

                // The radio buttons are added to the group in the order Off, ShowAllSeats,
                // ShowRecent. The group's checked index is converted through the
                // SeatDisplaySetting enum and bound both ways to the model's SeatDisplaySetting.
                var radShow = new XRadioButtonGroup(new XEnumIntConverter(typeof(SeatDisplaySetting)));
                radShow.Add(radOff);
                radShow.Add(radShowAllSeats);
                radShow.Add(radShowRecent);
                radShow.BindToSource(nameof(radShow.CheckedIndexEnum), n, nameof(n.SeatDisplaySetting));

                // Group membership and layout are separate. The first two buttons share a
                // horizontal row, while ShowRecent sits in its own row next to its minutes
                // spinner.
                var layoutSetting = new XLinearLayoutView(XOrientation.Horizontal);
                layoutSetting.Add(radOff);
                layoutSetting.Add(radShowAllSeats);

                // The recent-display window is set in minutes, from 1 to 60 in steps of 1.
                var numRecentLength = Theme2.NumericUpDownInt(1, 60, 1, n, nameof(n.SeatDisplayRecentMinutes));
                numRecentLength.Margins = numRecentLength.Margins.WithLeftSetTo(0);

                var layoutShowRecent = new XTableLayoutView();
                layoutShowRecent.SetCellView(0, 0, radShowRecent, XContentAlignment.MiddleLeft);
                layoutShowRecent.SetCellView(0, 1, numRecentLength, XContentAlignment.MiddleLeft);
                layoutShowRecent.SetColumnWidths(new float[] { -2.0f, -1.0f });

                var seatDisplayOptionsLayout = new XTableLayoutView();
                seatDisplayOptionsLayout.Margins = new XThickness(0, 5);
                seatDisplayOptionsLayout.SetCellView(0, 0, layoutSetting);
                seatDisplayOptionsLayout.SetCellView(1, 0, layoutShowRecent);
                seatDisplayOptionsLayout.SetAllColumnWidths(-1);
                return seatDisplayOptionsLayout;
            }
            void SeatOrderOptions(XTableLayoutView layout)
            {
                var radOrderTableSeat = Theme2.RadioButton(Lang.SeatDisplayOrderByTableAndSeat);
                radOrderTableSeat.Padding = radOrderTableSeat.Padding.WithRightSetTo(0);

                var radOrderPlayer = Theme2.RadioButton(Lang.SeatDisplayOrderByName, leftMargin: 9);
                radOrderPlayer.Padding = radOrderTableSeat.Padding.WithRightSetTo(0);

                var layoutChoices = new XTableLayoutView();
                layoutChoices.SetCellView(0, 0, radOrderTableSeat);
                layoutChoices.SetCellView(0, 1, radOrderPlayer);

                // The radio buttons are collected from layoutChoices into a group whose checked
                // index is converted through the SeatDisplayOrder enum and bound to the model's
                // SeatDisplayOrder.
                var rbgOrder = new XRadioButtonGroup(new XEnumIntConverter(typeof(SeatDisplayOrder)));
                rbgOrder.AddRadioButtonsFrom(layoutChoices);
                rbgOrder.BindToSource(nameof(rbgOrder.CheckedIndexEnum), BlindsModel.Seating, nameof(BlindsModel.Seating.SeatDisplayOrder));

                // Reading RowCount just before setting cells appends a new row. For example, on
                // the empty grid this is row 0, and the next helper gets row 1.
                int row = layout.RowCount;
                layout.SetCellView(row, 0, Theme.InlineLabel(Lang.SeatDisplayOrderBy));
                layout.SetCellView(row, 1, layoutChoices, XContentAlignment.MiddleLeft);
            }
            void TableIndexFormat(XTableLayoutView layout)
            {
                var radTableIndexNum = Theme2.RadioButton(Lang.TableIndexNumeric);
                var radTableIndexChar = Theme2.RadioButton(Lang.TableIndexChar);

                var layoutChoices = new XTableLayoutView();
                layoutChoices.SetCellView(0, 0, radTableIndexNum);
                layoutChoices.SetCellView(0, 1, radTableIndexChar);

                // This follows the same pattern as the order options, but converts through
                // TableIndexFormat. A change here triggers the binding registered in
                // OnFirstAppearanceBackgroundThread, which relabels the custom table-name rows.
                var rbgOrder = new XRadioButtonGroup(new XEnumIntConverter(typeof(TableIndexFormat)));
                rbgOrder.AddRadioButtonsFrom(layoutChoices);
                rbgOrder.BindToSource(nameof(rbgOrder.CheckedIndexEnum), BlindsModel.Seating, nameof(BlindsModel.Seating.TableIndexFormat));

                int row = layout.RowCount;
                layout.SetCellView(row, 0, Theme.InlineLabel(Lang.TableIndex));
                layout.SetCellView(row, 1, layoutChoices, XContentAlignment.MiddleLeft);
            }
            void SeatingTextScrollSpeed(XTableLayoutView layout)
            {
                // Seating "text scroll speed" [Seating Screen Only - not for full screen seating display]

                var numSeatingTextScrollSpeed = Theme2.NumericUpDownInt(
                      1, 5, 1, BlindsModel.Seating, nameof(BlindsModel.Seating.SeatDisplayScrollSpeed));

                int row = layout.RowCount;
                layout.SetCellView(row, 0, Theme.InlineLabel(Lang.SeatScrollSpeed));
                layout.SetCellView(row, 1, numSeatingTextScrollSpeed, XContentAlignment.MiddleLeft);
            }
            void SeatingTextSize(XTableLayoutView layout)
            {
                // Seating "text size"

                var numSeatingSize = Theme2.NumericUpDownInt(
                    1, 5, 1, BlindsModel.Seating, nameof(BlindsModel.Seating.SeatDisplayTextSize));

                int row = layout.RowCount;
                layout.SetCellView(row, 0, Theme.InlineLabel(Lang.SeatTextSize));
                layout.SetCellView(row, 1, numSeatingSize, XContentAlignment.MiddleLeft);
            }
            XView ShowFullScreenBeforeStartOfGame()
            {
                // Each of the three remaining checkbox helpers binds one boolean seating-model
                // property and differs from the others only in its margins.
                var checkShowFullScreenBeforeStart = Theme.Checkbox(Lang.SeatsShowFullScreenBeforeStartOfGame,
                    BlindsModel.Seating, nameof(BlindsModel.Seating.SeatDisplayFullScreenBeforeStartOfGame));

                checkShowFullScreenBeforeStart.Margins = checkShowFullScreenBeforeStart.Margins.WithTopSetTo(6);
                return checkShowFullScreenBeforeStart;
            }
            XView ReplacePreviousNextBlinds()
            {
                var checkReplaceBlinds = Theme.Checkbox(Lang.SeatsReplacePreviousNextBlinds,
                    BlindsModel.Seating, nameof(BlindsModel.Seating.SeatDisplayReplacePreviousNextBlinds));

                checkReplaceBlinds.Margins = checkReplaceBlinds.Margins.WithTopSetTo(3).WithBottomSetTo(3);
                return checkReplaceBlinds;
            }
            XView SeatingOutlineText()
            {
                var checkOutlineText = Theme.Checkbox(Lang.SeatsOutlineText,
                    BlindsModel.Seating, nameof(BlindsModel.Seating.SeatDisplayOutlineText));

                checkOutlineText.Margins = checkOutlineText.Margins.WithTopSetTo(3).WithBottomSetTo(9);
                return checkOutlineText;
            }

        }

        void AddSection_CustomTableNames()
        {
            // The section's content layout is stored in _customTableNamesLayout through the out
            // parameter, not in a local variable.
            var expander = NewExpandablePanelView(Lang.CustomTableNames, out _customTableNamesLayout);
            expander.BindToSource(nameof(expander.Expanded), _seatingPageModel, nameof(_seatingPageModel.CustomTableNamesSectionExpanded));

            // The editor grid is kept in a field because UpdateDefaultTableNames later finds each
            // row's label and edit box by cell position.
            _tableNameEditors = new XTableLayoutView();
            _tableNameEditors.WidthFillParent = true;
            _tableNameEditors.SetColumnWidths(-1, -2);
            _tableNameEditors.Padding = new XThickness(0, 6);
            // The localized table word is read once here and reused for all 25 initial labels.
            var langTable = Lang.GetString(LangStringId.seating_table);

            // Rows 1 to 25 are used, so the row number equals the table number and row 0 of the
            // grid is never set.
            for (int t = 1; t <= 25; t++)
            {
                var txtLabel = new XTextView();
                txtLabel.Margins = new XThickness(6, 3, 6, 3);
                txtLabel.TextAlign = XContentAlignment.MiddleLeft;

                var editCustomTableName = Theme2.EditBox();
                editCustomTableName.Margins = new XThickness(0, 3, 6, 3);
                editCustomTableName.MaxTextLength = 50;
                // Each edit box is bound to a CustomTableNames property named after its row, for
                // example "Table7" for row 7, and accepts at most 50 characters.
                editCustomTableName.BindToSource(nameof(editCustomTableName.Text), _seating.CustomTableNames, $"Table{t}");

                // The label and placeholder are filled in now, so the rows are correct before any
                // language or format change arrives.
                UpdateDefaultTableNames(txtLabel, editCustomTableName, langTable, t);

                _tableNameEditors.SetCellView(t, 0, txtLabel, XContentAlignment.Fill);
                _tableNameEditors.SetCellView(t, 1, editCustomTableName);

            }
            // The whole editor grid occupies a single cell of the section layout.
            _customTableNamesLayout.SetCellView(0, 0, _tableNameEditors);
            _pageLayout.Add(expander);
        }

        /// <summary>
        /// Relabels all 25 rows after a language or index-format change. It returns early if the
        /// editor grid has not been built yet.
        /// </summary>
        void UpdateDefaultTableNames()
        {
            if (!XLog.AssertNotNull(_tableNameEditors, nameof(_tableNameEditors), nameof(UpdateDefaultTableNames)))
                return;

            // The loop runs on a background thread and hands each row's update to the UI thread.
            // Awaiting each UI call before the loop moves on means the lambda's captured t still
            // equals the row being updated.
            XObject.PostToBackgroundThread(async () =>
            {
                for (int t = 1; t <= 25; t++)
                {
                    // The cells are looked up at the same row and column positions where
                    // AddSection_CustomTableNames placed them. If a cell holds a different view
                    // type, the "as" cast gives null, and the overload's argument check stops that
                    // row's update.
                    var txtLabel = _tableNameEditors.GetCellView(t, 0) as XTextView;
                    var editCustomTableName = _tableNameEditors.GetCellView(t, 1) as XTextEditView;
                    // The table word is re-read for every row, so the newest language string is
                    // used.
                    var langTable = Lang.GetString(LangStringId.seating_table);

                    await XObject.RunOnUIThreadAsync(() =>
                    {
                        UpdateDefaultTableNames(txtLabel, editCustomTableName, langTable, t);
                    });
                }
            });
        }
        /// <summary>
        /// Sets one row's label and placeholder from the table word and the formatted index. For
        /// example, if langTable is "Table" and FormatTableIndex(3) returns "3", the label becomes
        /// "Table 3:" and the empty-box placeholder becomes "Table 3", without the colon.
        /// </summary>
        void UpdateDefaultTableNames (XTextView txtLabel, XTextEditView ?editCustomTableName, string langTable, int t)
        {
            if (!XLog.AssertArgumentNotNull(txtLabel, nameof(txtLabel), nameof(UpdateDefaultTableNames)))
                return;

            if (!XLog.AssertArgumentNotNull(editCustomTableName, nameof(editCustomTableName), nameof(UpdateDefaultTableNames)))
                return;

            int tableIndex = t;
            // The index text comes from TableStatus.FormatTableIndex, not from the row number
            // directly.
            var indexStr = TableStatus.FormatTableIndex(tableIndex);
            txtLabel.Text = $"{langTable} {indexStr}:";

            editCustomTableName.EmptyTextMessage = $"{langTable} {indexStr}";
        }


        /// <summary>
        /// Returns a bordered, light-yellow, one-row table with the message in column 0. Callers
        /// can add more cells, as the configuration section does by placing its tracking-mode
        /// button in column 1.
        /// </summary>
        internal static XTableLayoutView NewWarningMessage(string message)
        {
            var txt = new XTextView(message);
            txt.TextAlign = XContentAlignment.MiddleCenter;
            txt.Padding = new XThickness(0, 0, 5, 0);
            // The message font is scaled to 90 percent of its default size.
            txt.FontSize *= 0.9f;

            var layout = new XTableLayoutView(){MarginsAll = 5, PaddingAll = 5, BordersAll = 1, BackColor = Color.LightYellow};
            layout.SetCellView(0, 0, txt, XContentAlignment.Fill);
            layout.SetColumnWidth(0, -2);
            return layout;
        }
        #endregion

        #region Fields

        /// <summary>
        /// This is the seating model that most controls on the page bind to. The page model below
        /// supplies section expanded states, summaries and enablement flags.
        /// </summary>
        private readonly SeatingModel _seating;
        private readonly SeatingPageModel _seatingPageModel;

        private readonly XLinearLayoutView _pageLayout;
        /// <summary>
        /// This field is assigned only through the out parameter in AddSection_CustomTableNames.
        /// </summary>
        private XTableLayoutView _customTableNamesLayout;
        /// <summary>
        /// This field is null until AddSection_CustomTableNames runs, and UpdateDefaultTableNames
        /// checks for that before using it.
        /// </summary>
        private XTableLayoutView _tableNameEditors;
        #endregion
    }
}
