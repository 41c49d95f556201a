/*
 * Builds the tournament set-up page as one vertically scrolling linear layout. The title section
 * is built in the constructor, and the chips, blinds schedule and prizes sections are added
 * through AddSection when the page first appears. Each section keeps its display view in a field
 * and has an Update method that refills that view from BlindsModel. These methods run when the
 * section is built, from BlindsModel change events subscribed during the build, and from
 * OnAppearing on later appearances. Each Update method checks its field for null, so it does
 * nothing if it runs before its section exists.
 */
using XLib;
using XLib.App;
using XLib.Drawing;
using XLib.Synchronization;
using XLib.Views;

using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.ChipStacks;

namespace BrameVan.BlindsAreUp.Views.Pages
{
public partial class SetUpTourneyPage : BaseNavPage
    {
    /// <summary>
    /// The title section is added before the loading message, so it sits above it while the other
    /// sections are still to be built.
    /// </summary>
    public SetUpTourneyPage (XPagesViewModel controlsViewModel) : base ("SetUpTourneyNavPage", controlsViewModel)
        {
        Title = "Set Up Tournament";

        _pageLayout = new XLinearLayoutView();
        _pageLayout.VerticalScrolling = true;

        AddSection_TournamentInfo();
        
        AddLoadingMessage (_pageLayout);
        
        ContentView = _pageLayout;
        }
        
    public override void OnAppearing()
        {
        base.OnAppearing();
        
        // The first appearance is skipped because each section builder already calls its Update
        // method when it creates its views. Later appearances refresh all four sections, so
        // changes made on other pages show.
        if (!IsFirstAppearance)
            {
            UpdateTourneyInfo();
            UpdateStackSizesInfo();
            UpdateScheduleInfo();
            UpdatePrizeInfo();
            }
        }
        
    protected override void OnFirstAppearanceBackgroundThread()
        {
        // The three section builders are passed as methods to AddSection, and the order of these
        // calls is their order on the page.
        AddSection (_pageLayout, AddSection_Chips);
        AddSection (_pageLayout, AddSection_Schedule);
        AddSection (_pageLayout, AddSection_Prizes);
		
		AddEndOfPage (_pageLayout);
        }
    
    protected override void InitButtonBarButtons()
        {
        // The save button gets 12 units of right margin and right padding, and the load button
        // gets no margins and 6 of right padding. Empty space is added between them and the quick
        // setup button.
        var btnSaveTourney = NewScreenButtonSlim (XPageViewType.SaveTourney, null);
        btnSaveTourney.Margins = new XThickness (0, 0, 12, 0);
        btnSaveTourney.Padding = new XThickness (0, 0, 12, 0);
        
        var btnLoadTourney = NewScreenButtonSlim (XPageViewType.LoadTourney, null);
        btnLoadTourney.MarginsAll = 0;
        btnLoadTourney.Padding = new XThickness (0, 0, 6, 0);
        
        ButtonBar.AddButton (btnSaveTourney);
        ButtonBar.AddButton (btnLoadTourney);
        ButtonBar.AddEmptySpace();
        ButtonBar.AddButton (NewQuickSetupButton());
        }
        
        
        
        
        
        
        
        
        
        
        
        
    #region Tournament Info and Tournament Functions
    
    /// <summary>
    /// Puts the title text in cell (0,0) and the edit button in cell (0,1). It also subscribes to
    /// ScheduleInfoChangedEvent so a renamed schedule updates the text; a new handler is added each
    /// time this method runs.
    /// </summary>
    private void AddSection_TournamentInfo()
        {
        _pageLayout.Add (Theme2.Heading ("Tournament Title"));
        
        _txtTourneyInfo = Theme2.Text();
        _txtTourneyInfo.Margins = _txtTourneyInfo.Margins.WithRightSetTo (6);
        UpdateTourneyInfo();
        
        XCustomButton2 btnEditTourneyDetails = NewScreenButtonSlim (XPageViewType.EditTourneyInfo);
        
		var tableLayout = Theme2.SectionTable();
        tableLayout.SetCellView (0, 0, _txtTourneyInfo);
        tableLayout.SetCellView (0, 1, btnEditTourneyDetails);
        
        BlindsModel.ScheduleInfoChangedEvent += (s, e) =>
            {
            UpdateTourneyInfo();
            };
        
        _pageLayout.Add (tableLayout);
        }
        
    private void UpdateTourneyInfo()
        {
        // The guard covers calls from OnAppearing or the event before AddSection_TournamentInfo
        // has created the text view.
        if (_txtTourneyInfo != null)
            {
            var blindSchedule = BlindsModel.BlindSchedule;
            _txtTourneyInfo.Text = (blindSchedule.Name);
            }
        }
    
    #endregion
    
    
    
    #region Chip Stacks
    
    /// <summary>
    /// Builds a 2x2 table with the stack summary and chip display in the left column, each beside
    /// the button for the page that edits it. Both summary views receive the BlindSchedule instance
    /// current at build time.
    /// </summary>
    private void AddSection_Chips()
        {
        _pageLayout.Add (Theme2.HeadingDivider ("Chips"));

        var stackSummaryTable = new StacksSummaryTable (BlindsModel.BlindSchedule);
        var btnPlayerStacks = NewScreenButton (XPageViewType.ChipStacks, null);
        var chipsDisplay = new Views.Chips.XChipsDisplaySummaryView();
        chipsDisplay.BlindSchedule = BlindsModel.BlindSchedule;
        var btnChipSetEditor = NewScreenButton (XPageViewType.ChipSetEditor, null);

        var tableLayout = Theme2.SectionTable();
        tableLayout.SetCellView (0, 0, stackSummaryTable);
		tableLayout.SetCellView (0, 1, btnPlayerStacks);
		tableLayout.SetCellView (1, 0, chipsDisplay);
		tableLayout.SetCellView (1, 1, btnChipSetEditor);
        
        UpdateStackSizesInfo();
        
        _pageLayout.Add (tableLayout);
        }
    
    private void UpdateStackSizesInfo()
        {
        }
    
    #endregion
    
    
    
    #region Schedule And Speeds
    
    /// <summary>
    /// Places the schedule summary beside a one-column table of three buttons aligned top centre.
    /// Both the BlindAddedRemoved and BlindUpdated events re-render the summary, and the final call
    /// fills it the first time.
    /// </summary>
    private void AddSection_Schedule()
        {
        _pageLayout.Add (Theme2.HeadingDivider ("Blinds Schedule"));

        _scheduleSummaryTable = new ScheduleSummaryTable();

        XCustomButton2 btnBlindsSchedule = NewScreenButton (XPageViewType.BlindsSchedule);

        XCustomButton2 btnScheduleGenerate = NewScreenButton (XPageViewType.ScheduleGenerator);

        XCustomButton2 btnTimerOptions = NewScreenButton (XPageViewType.TimerOptions);
        
        // Sets a height of 2.2 times the default font height, with the cast truncating the result:
        // a 20-pixel font gives 44, and a 15-pixel font gives 33.
        btnBlindsSchedule.OverrideContentHeight = (int)(XFont.DefaultFont.Height * 2.2f);
        btnScheduleGenerate.Margins = btnScheduleGenerate.Margins.WithTopSetTo (9);

        var buttonTable = new XTableLayoutView();
        buttonTable.SetCellView (0, 0, btnBlindsSchedule);
        buttonTable.SetCellView (1, 0, btnScheduleGenerate);
        buttonTable.SetCellView (2, 0, btnTimerOptions);

        var tableLayout = Theme2.SectionTable (_scheduleSummaryTable, buttonTable);
        tableLayout.SetCellAlignment (buttonTable, XContentAlignment.TopCenter);
        
        _pageLayout.Add (tableLayout);
        
        BlindsModel.BlindAddedRemovedEvent += (s, e) =>
            {
            UpdateScheduleInfo();
            };
        
        BlindsModel.BlindUpdatedEvent += (s, e) =>
            {
            UpdateScheduleInfo();
            };

        UpdateScheduleInfo();
        }
    
    private void UpdateScheduleInfo()
        {
        if (_scheduleSummaryTable != null)
            {
            // Both the schedule and the model itself are passed, so the summary can draw on model
            // state beyond the schedule.
            _scheduleSummaryTable.ShowScheduleInfo (BlindsModel.BlindSchedule, BlindsModel);
            }
        }
    
    #endregion
    
    
    
    #region Prizes
    
    /// <summary>
    /// No model event is subscribed here, so the prize text is refreshed only when the section is
    /// built and from OnAppearing.
    /// </summary>
    private void AddSection_Prizes()
        {
        _pageLayout.Add (Theme2.HeadingDivider ("Money and Prizes"));

        _txtPrizeInfo = Theme2.Text();
        UpdatePrizeInfo();

        XCustomButton2 btnPrizes = NewScreenButton (XPageViewType.MoneyAndPrizes);
        btnPrizes.WidthFillParent = false;
        btnPrizes.OverrideContentHeight = (int)(XFont.DefaultFont.Height * 2.2f);
        
        _pageLayout.Add (Theme2.SectionTable (_txtPrizeInfo, btnPrizes));
        }
        
    private void UpdatePrizeInfo()
        {
        if (_txtPrizeInfo != null)
            {
            _txtPrizeInfo.Text = BlindsModel.PayoutCalculatorModel.GetMoneyAndPrizesSummaryText();
            }
        }
    
    #endregion
    }

}
