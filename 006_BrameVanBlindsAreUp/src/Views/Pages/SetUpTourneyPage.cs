/*
 * Builds a vertically scrolling tournament setup screen from sections that each pair a summary
 * view with buttons opening other screens. The constructor adds only the title section and a
 * loading message, and the chips, schedule, prizes and seating sections plus the end of the page
 * are appended later in OnFirstAppearanceBackgroundThread. The title, schedule, prize and seating
 * views are kept in fields so their Update methods can refresh them from BlindsModel. That happens
 * on model events and on every appearance after the first. Each Update method skips work while its
 * field is still null, so it can be called before its section exists.
 */
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Chips;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.ChipStacks;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages
{
    public class SetUpTourneyPage : BaseNavPage
    {
        /// <summary>
        /// Single container every section is appended to, in call order; it becomes ContentView, so
        /// all sections scroll together.
        /// </summary>
        private XLinearLayoutView _pageLayout;
        private XTextView _txtTourneyInfo;
        private ScheduleSummaryTable _scheduleSummaryTable;
        private XTextView _txtPrizeInfo;
        private XTextView _txtSeatingInfo;

        public SetUpTourneyPage(XPageViewType viewType, XPagesViewModel pagesViewModel) :
            base(viewType, pagesViewModel)
        {
            Title = "Set Up Tournament";

            _pageLayout = new XLinearLayoutView();
            _pageLayout.VerticalScrolling = true;

            AddSection_TournamentInfo();
            // Sits below the title section, and the sections added on first appearance are
            // appended after it.
            AddLoadingMessage(_pageLayout);

            ContentView = _pageLayout;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Called before the first appearance so we don't need to reload here
            if (!IsFirstAppearance)
            {
                // Later appearances refresh every section, since the shown text is read from
                // BlindsModel only when an Update runs and other screens may have changed the
                // model meanwhile.
                UpdateTourneyInfo();
                UpdateStackSizesInfo();
                UpdateScheduleInfo();
                UpdatePrizeInfo();
                UpdateSeatingInfo();
            }
        }

        /// <summary>
        /// The order of these calls is the top-to-bottom order of the sections on the page, with
        /// the end-of-page marker appended last.
        /// </summary>
        protected override void OnFirstAppearanceBackgroundThread()
        {
            AddSection(_pageLayout, AddSection_Chips);
            AddSection(_pageLayout, AddSection_Schedule);
            AddSection(_pageLayout, AddSection_Prizes);
            AddSection(_pageLayout, AddSection_Seating);

            AddEndOfPage(_pageLayout);
        }

        protected override void InitButtonBarButtons()
        {
            // Saving the tournament
            XView saveTourneyButton = NewScreenButtonSlim(XPageViewType.SaveTourney);
            // Save has no margins while Load gets a 3-unit right margin, keeping the two buttons
            // close together at the start of the bar.
            saveTourneyButton.MarginsAll = 0;
            saveTourneyButton.Padding = new XThickness(0, 0, 6, 0);

            // Loading
            XView loadTourneyButton = NewScreenButtonSlim(XPageViewType.LoadTourney);
            loadTourneyButton.Margins = new XThickness(0, 0, 3, 0);
            loadTourneyButton.Padding = new XThickness(0, 0, 6, 0);

            // Player Tracking
            XView playerTrackingButton = NewPlayerTrackingModeButton();
            playerTrackingButton.Margins = new XThickness(3, 0);

            // Quick Setup
            XView quickSetupButton = NewQuickSetupButton();

            // Save and Load sit at the left, Player Tracking sits between two empty spaces, and
            // Quick Setup ends the bar.
            ButtonBar.AddButton(saveTourneyButton, -1);
            ButtonBar.AddButton(loadTourneyButton, -1);
            ButtonBar.AddEmptySpace();
            ButtonBar.AddButton(playerTrackingButton, -1);
            ButtonBar.AddEmptySpace();
            ButtonBar.AddButton(quickSetupButton, -1);

            ButtonBarUseNoSpace = true;
        }

        private void AddSection_TournamentInfo()
        {
            _pageLayout.Add(Theme2.Heading("Tournament Title"));

            _txtTourneyInfo = Theme2.Text();
            // A right margin of 6 keeps the title text off the edit button in the next cell.
            _txtTourneyInfo.Margins = _txtTourneyInfo.Margins.WithRightSetTo(6);

            // The field is assigned just above, so the null check in UpdateTourneyInfo passes and
            // the current name is shown at once.
            UpdateTourneyInfo();

            XCustomButton2 editInfoButton = NewScreenButtonSlim(XPageViewType.EditTourneyInfo);

            // Table
            XTableLayoutView table = Theme2.SectionTable();
            table.SetCellView(0, 0, _txtTourneyInfo);
            table.SetCellView(0, 1, editInfoButton);

            // Update stuff
            BlindsModel.ScheduleInfoChangedEvent += (s, e) =>
            {
                // Subscribed once, when the section is built in the constructor, so the title
                // follows schedule info changes even while the page is not showing.
                UpdateTourneyInfo();
            };

            _pageLayout.Add(table);
        }

        private void UpdateTourneyInfo()
        {
            // Returns quietly while the title view has not been created.
            if (_txtTourneyInfo != null)
            {
                XBlindSchedule schedule = BlindsModel.BlindSchedule;
                _txtTourneyInfo.Text = schedule.Name;
            }
        }

        private void AddSection_Chips()
        {
            _pageLayout.Add(Theme2.HeadingDivider("Chips"));

            // Chips: Summary on the Left
            var chipsSummaryView = new StacksSummaryTable(BlindsModel.BlindSchedule);

            // Chips: Edit Chip Stacks button on the Right
            XCustomButton2 chipsEditButton = NewScreenButton(XPageViewType.ChipStacks);

            // Chips VIsual
            var chipsOnTable = new XChipsDisplaySummaryView();
            // Shares the same schedule object as the summary table, so both views describe the
            // same stacks.
            chipsOnTable.BlindSchedule = BlindsModel.BlindSchedule;

            // Chipset Editor
            var chipsetButton = NewScreenButton(XPageViewType.ChipSetEditor);

            // Section Table
            XTableLayoutView chipStacksSectionTable = Theme2.SectionTable();
            // The grid has two rows: the stack summary with its edit button, then the chip visual
            // with the chip set editor button.
            chipStacksSectionTable.SetCellView(0, 0, chipsSummaryView);
            chipStacksSectionTable.SetCellView(0, 1, chipsEditButton);

            chipStacksSectionTable.SetCellView(1, 0, chipsOnTable);
            chipStacksSectionTable.SetCellView(1, 1, chipsetButton);

            // Update
            UpdateStackSizesInfo();

            // Add to Page
            _pageLayout.Add(chipStacksSectionTable);
        }

        private void UpdateStackSizesInfo()
        {
        }

        private void AddSection_Schedule()
        {
            _pageLayout.Add(Theme2.HeadingDivider("Blinds Schedule"));

            _scheduleSummaryTable = new ScheduleSummaryTable();

            // Edit Schedule button
            XCustomButton2 editScheduleButton = NewScreenButton(XPageViewType.BlindsSchedule);
            XCustomButton2 scheduleGeneratorButton = NewScreenButton(XPageViewType.ScheduleGenerator);
            XCustomButton2 timerOptionsButton = NewScreenButton(XPageViewType.TimerOptions);

            // The button is 2.2 default line heights tall, truncated to an int; a font height of
            // 20 gives 44.
            editScheduleButton.OverrideContentHeight = (int)(XFont.DefaultFont.Height * 2.2f);
            // The top margin of 9 separates the generator button from the taller edit button above
            // it.
            scheduleGeneratorButton.Margins = scheduleGeneratorButton.Margins.WithTopSetTo(9);

            // Buttons table
            XTableLayoutView buttonsTable = new XTableLayoutView();
            buttonsTable.SetCellView(0, 0, editScheduleButton);
            buttonsTable.SetCellView(1, 0, scheduleGeneratorButton);
            buttonsTable.SetCellView(2, 0, timerOptionsButton);

            // Section Table
            XTableLayoutView scheduleSectionTable = Theme2.SectionTable(_scheduleSummaryTable, buttonsTable);
            // The buttons column is aligned to the top center, keeping it level with the top of
            // the summary table.
            scheduleSectionTable.SetCellAlignment(buttonsTable, XContentAlignment.TopCenter);

            // Add Section Table
            _pageLayout.Add(scheduleSectionTable);

            // Update stuff
            BlindsModel.BlindAddedRemovedEvent += (s, e) =>
            {
                // Adding, removing or editing a blind each re-renders the whole summary table.
                UpdateScheduleInfo();
            };

            BlindsModel.BlindUpdatedEvent += (s, e) =>
            {
                UpdateScheduleInfo();
            };

            // Attached as a method group, so this event's delegate takes no arguments, unlike the
            // (s, e) lambdas above.
            BlindsModel.QuickSetupFinished += UpdateScheduleInfo;

            // Fills the table immediately; the events above only cover changes made afterwards.
            UpdateScheduleInfo();
        }

        private void UpdateScheduleInfo()
        {
            if (_scheduleSummaryTable != null)
            {
                _scheduleSummaryTable.ShowScheduleInfo(BlindsModel.BlindSchedule, BlindsModel);
            }
        }

        private void AddSection_Prizes()
        {
            _pageLayout.Add(Theme2.HeadingDivider("Money and Prizes"));

            // Money and Prizes info on the Left
            _txtPrizeInfo = Theme2.Text();

            // Called after the field is set, so the summary text appears as soon as the section is
            // built.
            UpdatePrizeInfo();

            // Edit button on the Right
            XCustomButton2 prizesButton = NewScreenButton(XPageViewType.MoneyAndPrizes);
            prizesButton.WidthFillParent = false;
            // Same height formula as the edit schedule button, so both section buttons match.
            prizesButton.OverrideContentHeight = (int)(XFont.DefaultFont.Height * 2.2f);

            _pageLayout.Add(Theme2.SectionTable(_txtPrizeInfo, prizesButton));
        }

        private void UpdatePrizeInfo()
        {
            if (_txtPrizeInfo != null)
            {
                // The full, non-abbreviated summary is shown here.
                _txtPrizeInfo.Text = BlindsModel.PayoutCalculatorModel.GetMoneyAndPrizesSummaryText(abbreviated: false);
            }
        }

        private void AddSection_Seating()
        {
            _pageLayout.Add(Theme2.HeadingDivider("Seating"));

            // Seating Info
            _txtSeatingInfo = Theme2.Text();

            // Button
            XCustomButton2 seatingButton = NewScreenButton(XPageViewType.ConfigSeating);
            seatingButton.Padding = new XThickness(3,3,6,3);
            seatingButton.WidthFillParent = false;

            _pageLayout.Add(Theme2.SectionTable(_txtSeatingInfo, seatingButton));

            // Runs after the section is added, which is still fine because only the field needs to
            // exist for the text to be set.
            UpdateSeatingInfo();
        }

        private void UpdateSeatingInfo()
        {
            if (_txtSeatingInfo != null)
            {
                // The text is replaced in full each time, from the current seating model.
                _txtSeatingInfo.Text = BlindsModel.Seating.GetSeatingInfoString();
            }
        }
    }
}
