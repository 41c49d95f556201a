/*
 * Builds the set-up-tournament page as one vertically scrolling linear layout. The constructor
 * adds only the title section and a loading message. On first appearance the chips, blinds
 * schedule and money-and-prizes sections and an end-of-page marker are appended. The sections
 * store their views in fields, and the Update methods guard those fields against null, so they can
 * run before the section exists. Later appearances call all four Update methods, and model events
 * refresh the title and schedule while the page is open. Save and load tourney buttons go in the
 * button bar.
 */
using XLib;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.ChipStacks;
using XLib.Views.Dialogs;
using XLib.Drawing;

namespace BrameVan.BlindsAreUp.Views.Pages {
  /// <summary>
  /// Page for setting up a tournament
  /// Set 
  ///   - Tournament Name
  ///   - Schedule (Blinds, etc.)
  ///   - Prizes
  ///   - ChipStacks
  /// </summary>
  public partial class SetUpTourneyPage : BaseNavPage {

    public SetUpTourneyPage (XPagesViewModel controlsViewModel)
    : base("SetUpTourneyNavPage", controlsViewModel) {

      this.Title = "Set Up Tournament";

      // Shared by every section; each AddSection_ method appends to it, so the order of calls
      // fixes the on-screen order.
      _pageLayout = new XLinearLayoutView();
      _pageLayout.VerticalScrolling = true;

      AddSection_TournamentInfo();
      // Only the title section is built eagerly; the remaining sections are added in
      // OnFirstAppearanceBackgroundThread.
      AddLoadingMessage(_pageLayout);
      ContentView = _pageLayout;
    }

    public override void OnAppearing () {
      base.OnAppearing();
      // Skipped on the first appearance because each section's builder already calls its Update
      // method. Later appearances pick up changes made on other pages.
      if (!IsFirstAppearance) {
        UpdateTourneyInfo();
        UpdateStackSizesInfo();
        UpdateScheduleInfo();
        UpdatePrizeInfo();
      }
    }

    protected override void OnFirstAppearanceBackgroundThread () {
      // Sections appear in the order chips, schedule, prizes, followed by the end-of-page marker.
      this.AddSection(_pageLayout, AddSection_Chips);
      this.AddSection(_pageLayout, AddSection_Schedule);
      this.AddSection(_pageLayout, AddSection_Prizes);
      this.AddEndOfPage(_pageLayout);
    }

    //-------------------------------------------------------------------------
    #region Init ButtonBar

    protected override void InitButtonBarButtons () {
      var btnSaveTourney = this.NewScreenButtonSlim(XPageViewType.SaveTourney, null, true);
      // A right margin and padding of 12 separate save from load, which gets no margin and a
      // padding of 6.
      btnSaveTourney.Margins = new XThickness(0, 0, 12, 0);
      btnSaveTourney.Padding = new XThickness(0, 0, 12, 0);

      var btnLoadTourney = this.NewScreenButtonSlim(XPageViewType.LoadTourney, null, true);
      btnLoadTourney.MarginsAll = 0;
      btnLoadTourney.Padding = new XThickness(0, 0, 6, 0);

      this.ButtonBar.AddButton(btnSaveTourney);
      this.ButtonBar.AddButton(btnLoadTourney);
      this.ButtonBar.AddEmptySpace();
    }

    #endregion

    //-------------------------------------------------------------------------
    #region TourneyInfo

    private void AddSection_TournamentInfo () {
      _pageLayout.Add(Theme2.Heading("Tournament Title"));

      _txtTourneyInfo = Theme2.Text(null);
      _txtTourneyInfo.Margins = _txtTourneyInfo.Margins.WithRightSetTo(6);
      UpdateTourneyInfo();

      var btnTourneyInfo = this.NewScreenButtonSlim(XPageViewType.EditTourneyInfo, null, true);

      var table = Theme2.SectionTable();
      table.SetCellView(0, 0, _txtTourneyInfo);
      table.SetCellView(0, 1, btnTourneyInfo);

      // Subscribed once, from the constructor, so the title also refreshes on
      // ScheduleInfoChangedEvent while the page is showing, not only when it reappears.
      BlindsModel.ScheduleInfoChangedEvent += (s, e) => {
        UpdateTourneyInfo();
      };

      _pageLayout.Add(table);
    }

    /// <summary>
    /// Update the tourney info
    /// </summary>
    private void UpdateTourneyInfo () {
      // Null until AddSection_TournamentInfo creates the text view, so an early call does nothing.
      if (_txtTourneyInfo != null) {
        XBlindSchedule schedule = BlindsModel.BlindSchedule;
        _txtTourneyInfo.Text = schedule.Name;
      }
    }

    #endregion

    //-------------------------------------------------------------------------
    #region Chips

    private void AddSection_Chips () {
      _pageLayout.Add(Theme2.HeadingDivider("Chips"));

      // Both the stacks summary and the chip display are given the BlindSchedule instance current
      // when the section is built.
      var upperRightTable = new StacksSummaryTable(BlindsModel.BlindSchedule);
      var btnEditStacks = NewScreenButton(XPageViewType.ChipStacks, null);

      var btnChipStack = new Chips.XChipsDisplaySummaryView();
      btnChipStack.BlindSchedule = BlindsModel.BlindSchedule;
      var btnChipDenominations = NewScreenButton(XPageViewType.ChipSetEditor, null);

      var table = Theme2.SectionTable();
      table.SetCellView(0, 0, upperRightTable);
      table.SetCellView(0, 1, btnEditStacks);

      table.SetCellView(1, 0, btnChipStack);
      table.SetCellView(1, 1, btnChipDenominations);

      UpdateStackSizesInfo();
      _pageLayout.Add(table);
    }

    private void UpdateStackSizesInfo () {
    }

    #endregion

    //-------------------------------------------------------------------------
    #region Schedule

    private void AddSection_Schedule () {
      _pageLayout.Add(Theme2.HeadingDivider("Blinds Schedule"));

      _scheduleSummaryTable = new ScheduleSummaryTable();

      var btnBlindSchedule = this.NewScreenButton(XPageViewType.BlindsSchedule, null, true);

      var btnScheduleGenerator = this.NewScreenButton(XPageViewType.ScheduleGenerator, null, true);
      var btnTimerOptions = this.NewScreenButton(XPageViewType.TimerOptions, null, true);

      // Makes the schedule button about 2.2 default text lines tall; the prizes button uses the
      // same override.
      btnBlindSchedule.OverrideContentHeight = (int)(XFont.DefaultFont.Height * 2.2f);
      var lowerRight = new XTableLayoutView();
      lowerRight.SetCellView(0, 0, btnBlindSchedule);

      lowerRight.SetCellView(1, 0, btnScheduleGenerator);
      lowerRight.SetCellView(2, 0, btnTimerOptions);

      // Adds a top margin of 9 between the schedule button and the generator and timer-options
      // buttons below it.
      btnScheduleGenerator.Margins = btnScheduleGenerator.Margins.WithTopSetTo(9);

      var table = Theme2.SectionTable(_scheduleSummaryTable, lowerRight);
      table.SetCellAlignment(lowerRight, XContentAlignment.TopCenter);
      _pageLayout.Add(table);

      // Both add/remove and update events rebuild the summary, so it follows schedule edits made
      // while the page is shown.
      BlindsModel.BlindAddedRemovedEvent += (s, e) => {
        UpdateScheduleInfo();
      };
      BlindsModel.BlindUpdatedEvent += (s, e) => {
        UpdateScheduleInfo();
      };

      UpdateScheduleInfo();
    }

    private void UpdateScheduleInfo () {
      // Guards calls that arrive before AddSection_Schedule has created the table, such as an
      // OnAppearing refresh.
      if (_scheduleSummaryTable != null) {
        _scheduleSummaryTable.ShowScheduleInfo(BlindsModel.BlindSchedule, BlindsModel);
      }
    }

    #endregion

    //-------------------------------------------------------------------------
    #region Prizes

    private void AddSection_Prizes () {
      _pageLayout.Add(Theme2.HeadingDivider("Money and Prizes"));

      _txtPrizeInfo = Theme2.Text(null);
      UpdatePrizeInfo();

      var btnPrizesMoney = this.NewScreenButton(XPageViewType.MoneyAndPrizes, null);
      btnPrizesMoney.WidthFillParent = false;
      btnPrizesMoney.OverrideContentHeight = (int)(XFont.DefaultFont.Height * 2.2f);

      _pageLayout.Add(Theme2.SectionTable(_txtPrizeInfo, btnPrizesMoney));
    }

    private void UpdatePrizeInfo () {
      if (_txtPrizeInfo != null) {
        // The summary text comes from the payout calculator model; there is no event subscription
        // here, so it only refreshes when the section is built or the page reappears.
        _txtPrizeInfo.Text = BlindsModel.PayoutCalculatorModel.GetMoneyAndPrizesSummaryText(false);
      }
    }

    #endregion

  }
}
