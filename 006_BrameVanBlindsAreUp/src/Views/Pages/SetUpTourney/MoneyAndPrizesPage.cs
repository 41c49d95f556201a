/*
 * Edits a tournament's money and prize settings and keeps them in step with the shared payout
 * calculator model in both directions. The constructor subscribes to the model's property changes
 * and builds only a scrolling page layout with a loading message. The section builders fill in the
 * content, and CreatePrizePoolTournament must run before CreatePrizePoolSimple because the simple
 * view is added into the money layout the tournament builder creates. User edits in numeric
 * controls, preset Apply buttons and the Simple/Tournament buttons write into the model. The
 * model's change notifications then flow back through _payoutCalculatorModel_PropertyChanged to
 * refresh controls, visibility and section header summaries.
 */
#pragma warning disable
using XLib;
using XLib.Views;
using XLib.Drawing;
using XPokerRef;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Prizes;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes;
using System;
using System.Drawing;
using System.Linq;
using System.Text;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney
{
    public partial class MoneyAndPrizesPage : XPageBaseView
    {

        // Fields ========================================

        private MoneyAndPrizesPageModel _viewModel;
        /// <summary>
        /// Shared model taken from BlindsModel; the page both listens to its PropertyChanged and
        /// writes user edits straight into it, so every control change round-trips through here.
        /// </summary>
        private XPayoutCalculatorModel _payoutCalculatorModel;
        /// <summary>
        /// Set only while the prize count is copied from the model into _numericPrizeCount, so
        /// _numericPrizeCount_ValueChanged does not report that copy back to the model as a user
        /// change.
        /// </summary>
        private bool _loading;


        // Views

        private XLinearLayoutView _pageLayout;
        // - Money section
        private XExpandablePanelView _moneyExpandablePanelView;
        /// <summary>
        /// Holds both the tournament and simple prize pool views; ShowSimpleOrTournamentView keeps
        /// only one of them visible at a time.
        /// </summary>
        private XTableLayoutView _moneyLayoutView;
        // - Prizes section
        private XExpandablePanelView _prizesExpandablePanelView;
        private XPrizePoolTournamentView2 _prizePoolTournamentView;
        private XPrizePoolSimpleView _prizePoolSimpleView;
        private PrizePercentagesEditorView _prizePercentagesEditorView;
        private XNumericUpDown _numericPrizeCount;
        private XNumericUpDownDecimal2 _numericRoundToNearest;
        private XCheckboxView _chkEnsureFirstPrizeIsLargest;
        private XTextView _txtPrizePoolIncrementsLabel;
        private XNumericUpDown _numericPrizePoolIncrements;
        private XNumericUpDownDecimal1 _numericPrizePercentIncrements;

        /// <summary>
        /// Created in InitButtonBarButtons; ShowSimpleOrTournamentView dereferences both without
        /// null checks, so the button bar must be initialised before any mode switch is shown.
        /// </summary>
        private XCustomButton _btnSimple;
        private XCustomButton _btnTournament;


        // - data decilarations
        private long[] _validPrizePoolIncrements;       // the valid values for the prize pool increments
        /// <summary>
        /// Both lists are filled lazily by InitPrizePoolIncrements and InitPrizePercentIncrements
        /// and reused as the numeric controls' value lists.
        /// </summary>
        private XDecimal1[] _validPrizePercentIncrements;       // the valid values for the prize percent increments



        // Statics ========================================
		public static readonly int PaddingLeftRight;
        public static readonly int PaddingTopBottom;
		public static readonly Color SectionHeaderBackColor = Color.Green;
		public static readonly Color Header1BackColor = Color.LightGray;
		public static readonly Color ErrorBackColor = Color.LightPink;
		/// <summary>
		/// Sizes scale from the platform default, e.g. a default of 10 gives 12 for money and
		/// Header2 text and 15 for Header1 text.
		/// </summary>
		public static readonly float NormalFontSize = XPlatform.DefaultFontSize;
		public static readonly float MoneyFontSize = NormalFontSize * 1.2f;
		public static readonly float Header1FontSize = NormalFontSize * 1.5f;
		public static readonly float Header2FontSize = NormalFontSize * 1.2f;

        public MoneyAndPrizesPage(XPageViewType pageType, XPagesViewModel model) : base(pageType, model)
        {
            _viewModel = new MoneyAndPrizesPageModel();
            
            // initialize basic view properties
            Title = "Money and Prizes";

            // bind to our models
            _payoutCalculatorModel = model.BlindsModel.PayoutCalculatorModel;
            // Subscribed before any section exists, so the handler must tolerate notifications
            // that arrive while its target controls are still null.
            _payoutCalculatorModel.PropertyChanged += _payoutCalculatorModel_PropertyChanged;

            // create main view
            // Layout managers - will calc the element positions and size for us
            _pageLayout = new XLinearLayoutView("PageLayout");
            _pageLayout.WidthFillParent = true;
            // The page fills its parent's width and scrolls vertically, so sections of any
            // combined height remain reachable.
            _pageLayout.VerticalScrolling = true;

            //  setup loading layout
            AddLoadingMessage(_pageLayout);

            // Assign the main view to this windows Content view
            ContentView = _pageLayout;

            // we want to update the section heading after certain chagnes to settings changes the summary
            AppConfig.SubscriptionLevel.Changed += UpdatePrizesSectionHeaderSummary;
        }

        /// <summary>
        /// Adds space first so the two mode buttons follow it; the casts give access to Font.Bold
        /// and Selected, which ShowSimpleOrTournamentView uses to mark the active mode.
        /// </summary>
        protected override void InitButtonBarButtons()
        {
            ButtonBar.AddEmptySpace();
            _btnSimple = (XCustomButton) ButtonBar.AddSmallButton("Simple");
            _btnTournament = (XCustomButton) ButtonBar.AddSmallButton("Tournament");
        }


        public override void Focus()
        {
            base.Focus();
        }

        // - the views for this page

        // create tournament prize pool editing view
        private void CreatePrizePoolTournament()
        {
            // Create Expanded
            _moneyExpandablePanelView = NewExpandablePanelView("", out _moneyLayoutView);
            // Binding Expanded to the page view model lets the money section's open or closed
            // state come from the view model rather than the panel.
            _moneyExpandablePanelView.BindToSource("Expanded", _viewModel, nameof(_viewModel.MoneySectionExpanded));
            _moneyLayoutView.Padding = new XThickness(0, 0, 0, 9);
            _pageLayout.Add(_moneyExpandablePanelView);

            // Create the tournament layout view that we will show whe user selects "tournament" instead of "simple"
            _prizePoolTournamentView = new XPrizePoolTournamentView2(this.BlindsModel);
            // The tournament view reads from BlindsModel directly, unlike the simple view, which
            // is given the payout calculator model.
            _moneyLayoutView.Add(_prizePoolTournamentView);

            // The summary area will display the amounts in tournament or simple state, so make sure that exists first, and update it
            UpdateMoneySectionHeaderSummary();

            // now hide / show to get defult state
            ShowSimpleOrTournamentView();
        }

        // create simple prize pool editing view
        private void CreatePrizePoolSimple()
        {
            // create the simple / quick editing prizepool editing view
            _prizePoolSimpleView = new XPrizePoolSimpleView(_payoutCalculatorModel);

            // we have to manually set the number if increments we want in the old prizepool since we need to be able to switch back to it and
            // that also inits the text boxes correctly for that numnber of increments
            UpdateIncText();

            // add it to the money layout view that contains our prize pool tournament view / prize pool simple view editing views
            if (!XLog.AssertNotNull(_moneyLayoutView, nameof(_moneyLayoutView), nameof(CreatePrizePoolSimple))) return;
            // If the tournament section has not been built, the assert above fails and the simple
            // view is never added to the page.
            _moneyLayoutView.Add(_prizePoolSimpleView);

            // now hide / show to get default state
            ShowSimpleOrTournamentView();
        }

        // update header section financial summary, only if we are currently simple or tournament mode
        private void UpdateMoneySectionHeaderSummary()
        {
            if (_moneyExpandablePanelView == null) return;
            // When this reports that it posted the call elsewhere, this invocation stops, so the
            // summary is written only by the call running on the UI thread.
            if (PostIfNotOnUIThread(UpdateMoneySectionHeaderSummary)) return;

            // The text comes from the model's formatter, which is why a change to
            // FormatMoneyAmountsAsCurrency also triggers this refresh.
            _moneyExpandablePanelView.SummaryText = _payoutCalculatorModel.FormatMoneyAmount(_payoutCalculatorModel.PrizePool);
        }

        // show simple or tournament view
        private void ShowSimpleOrTournamentView()
        {
            // Off the UI thread the method re-runs itself synchronously on the UI thread and
            // returns, so the body below executes once, on the UI thread.
            if (!XLog.AssertOnUIThread(nameof(ShowSimpleOrTournamentView)))
            {
                // we're not on the UI thread, and it seems there are some situations when this happens so, run on UI thread
                RunOnUIThreadAndWait(ShowSimpleOrTournamentView);
                return;
            }

            // Layout is suspended so the heading, visibility and button changes below are applied
            // together before ResumeLayout.
            SuspendLayout();

            var simple = !_payoutCalculatorModel.ShowTournamentView;

            // Update section heading
            _moneyExpandablePanelView.Text = simple ? "Money - Simple" : "Money - Tournament";

            // show / hiode simple pool editing prizes area
            if (_prizePoolSimpleView != null)
                _prizePoolSimpleView.Visible = simple;

            // show / hide tournament pool editing prizes area
            if (_prizePoolTournamentView != null)
                _prizePoolTournamentView.Visible = !simple;

            // The increments label and control belong to the simple mode only, so tournament mode
            // hides both.
            if (_txtPrizePoolIncrementsLabel != null)
                _txtPrizePoolIncrementsLabel.Visible = simple;    // only show if we are in simple mode

            if (_numericPrizePoolIncrements != null)
                _numericPrizePoolIncrements.Visible = simple;     // only show if we are in simple mode

            // Bold and Selected mirror the mode, so exactly one of the two buttons appears active.
            _btnSimple.Font.Bold = simple;
            _btnSimple.Selected = simple;
            _btnTournament.Font.Bold = !simple;
            _btnTournament.Selected = !simple;

            ResumeLayout();
        }

        private void UpdateIncText()
        {
            // Copies the model's pool increment into the simple view; callers must ensure
            // _prizePoolSimpleView is non-null.
            _prizePoolSimpleView.SimplePrizePoolIncrement = _payoutCalculatorModel.PrizePoolInc;
        }

        private void UpdatePrizesSectionHeaderSummary()
        {
            // Returns quietly until the prizes panel exists, which matters because the
            // subscription level change handler can fire at any time.
            if (_prizesExpandablePanelView == null) return;
            if (PostIfNotOnUIThread(UpdatePrizesSectionHeaderSummary)) return;

            var prizeCount = _payoutCalculatorModel.PrizeCount;
            var percentagesArray = _payoutCalculatorModel.GetCurrentPercentagesArray();

            var str = new StringBuilder();

            if (!XLog.AssertNotNull(percentagesArray, nameof(percentagesArray), nameof(UpdatePrizesSectionHeaderSummary))) return;
            // Needs at least prizeCount percentages; with fewer, the summary is left unchanged
            // instead of indexing past the end.
            if (!XLog.Assert(percentagesArray.Count >= prizeCount, nameof(UpdatePrizesSectionHeaderSummary), nameof(UpdatePrizesSectionHeaderSummary))) return;

            for (int i = 0; i < prizeCount; i++)
            {
                var num = percentagesArray[i];
                if (i > 0)
                    str.Append(" ");
                // Each percentage is shown as a double followed by '%', space separated; e.g.
                // prize count 3 with 50, 30, 20 gives "50% 30% 20%".
                str.Append((double) num);
                str.Append('%');
            }

            _prizesExpandablePanelView.SummaryText = str.ToString();
        }

        private void AddPrizePercentagesPresetsTable(XLayoutView layoutView)
        {
            // Builds a fixed four-row table of heading, label, percentages and Apply button;
            // UpdatePrizePercentagesPresetsTable fills and hides rows, so presets beyond the
            // fourth are never shown.
            _presetsHeading = Theme2.HeadingDivider("Presets");
            _presetsHeading.Padding = new XThickness(3 + PaddingLeftRight, 0);
            layoutView.Add(_presetsHeading);
            _presetsTable = NewPanelTable(false, true);
            _presetsTable.WidthFillParent = false;
            _presetsTable.Padding = _presetsTable.Padding.WithTopSetTo(0);

            // create rows
            _presetTableLabels = new XTextView[4];
            _presetTablePercentages = new XTextView[4];
            _presetTableButtons = new XCustomButton[4];

            // Buttons use 80% of the page font; percentage text switches between full size and 90%
            // depending on the preset's prize count.
            float buttonFontSize = FontSize * 0.8f;
            _presetPercentagesFontSizeNormal = FontSize;
            _presetPercentagesFontSizeSmall = FontSize * 0.9f;

            for (int i = 0; i < 4; i++)
            {
                _presetTableLabels[i] = new XTextView("[Label]");
                _presetTablePercentages[i] = new XTextView("[Percentages]") { Margins = new XThickness(9, 3), FontSize = _presetPercentagesFontSizeNormal, TextAlign = XContentAlignment.MiddleCenter};
                _presetTableButtons[i] = new XCustomButton("Apply") { FontSize = buttonFontSize };
                // The handler receives the clicked button itself, and reads the preset back from
                // the property UpdatePrizePercentagesPresetsTable stored on it.
                _presetTableButtons[i].Click += (s, e) => OnPresetApplyClicked(s as XCustomButton);
                _presetsTable.SetCellView(i, 0, _presetTableLabels[i], XContentAlignment.MiddleRight);
                _presetsTable.SetCellView(i, 1, _presetTablePercentages[i], XContentAlignment.MiddleCenter);
                _presetsTable.SetCellView(i, 2, _presetTableButtons[i], XContentAlignment.MiddleLeft);
            }

            _presetsTable.SetColumnWidths(-1, -2, -1);
            _presetsTable.SetAllRowHeights(-1);
            _presetsTable.WidthFillParent = true;
            layoutView.Add(_presetsTable);

            // this will be hit when data changes, but we might want to ignore that
            _delayedUpdatePrizePercentagesPresetsTable = new XDelayedTask(UpdatePrizePercentagesPresetsTable, 100, true, true);

            Bind(_payoutCalculatorModel, nameof(_payoutCalculatorModel.PrizeCount), _delayedUpdatePrizePercentagesPresetsTable.Start);
            Bind(_payoutCalculatorModel, nameof(_payoutCalculatorModel.Percentages), _delayedUpdatePrizePercentagesPresetsTable.Start);

            // do it as soon as possible
            UpdatePrizePercentagesPresetsTable();
        }

        private XTextView _presetsHeading;

        private XTableLayoutView _presetsTable;
        
        private XTextView[] _presetTableLabels;
        private XTextView[] _presetTablePercentages;
        private XCustomButton[] _presetTableButtons;

        private float _presetPercentagesFontSizeNormal;
        private float _presetPercentagesFontSizeSmall;

        private XDelayedTask _delayedUpdatePrizePercentagesPresetsTable;

        // update the presets table from the current prize count and percentages
        private void UpdatePrizePercentagesPresetsTable()
        {
            // Both the page and the table are suspended so text, font and visibility updates for
            // all four rows are laid out once.
            SuspendLayout();
            _presetsTable.SuspendLayout();

            var prizeCount = _payoutCalculatorModel.PrizeCount;
            var percentagesArray = _payoutCalculatorModel.Percentages;
            // Presets depend on the prize count; a null result or a shorter list leaves the
            // remaining rows hidden.
            var presets = XPrizePercentages.GetPrizePercentagesPresets(prizeCount);
            var anyVisible = false;

            for (int i = 0; i < 4; i++)
            {
                var display = false;

                if (presets != null && i < presets.Count)
                {
                    // Get presets
                    var presetPercentages = presets[i].Percentages;

                    // Determine if it's a match with current values
                    var match = XDecimal1.Equals(presetPercentages, percentagesArray);

                    // Update values
                    _presetTableLabels[i].Text = presets[i].Description + ":";
                    _presetTablePercentages[i].Text = presets[i].PercentagesDisplayText;
                    _presetTablePercentages[i].BoldFont = match;
                    // Presets with up to five prizes use the normal size, larger ones the smaller
                    // size, e.g. an eight-prize preset uses 90% of the font.
                    _presetTablePercentages[i].FontSize = presets[i].PrizeCount <= 5 ? _presetPercentagesFontSizeNormal : _presetPercentagesFontSizeSmall;
                    // Stores the preset array on the button so OnPresetApplyClicked can apply it
                    // without knowing the row index.
                    _presetTableButtons[i].SetProperty("Percentages", presetPercentages);   // internal values for that button
                    _presetTableButtons[i].Enabled = !match;
                    display = true;
                }
               
                // Update visibilty
                _presetTableLabels[i].Visible = display;
                _presetTablePercentages[i].Visible = display;
                _presetTableButtons[i].Visible = display;

                if (display)
                    anyVisible = true;
            }
            
            // The Presets heading is hidden when no row is shown, e.g. for a prize count with no
            // presets.
            _presetsHeading.Visible = anyVisible;

            _presetsTable.ResumeLayout();
            
            ResumeLayout();
        }

        private void OnPresetApplyClicked(XCustomButton? btn)
        {
            if (!XLog.AssertArgumentNotNull(btn, nameof(btn), nameof(OnPresetApplyClicked))) return;
            var percentages = btn.GetProperty<XDecimal1[]?>("Percentages", null);
            // A missing or empty stored array aborts the click instead of sending an empty preset
            // to the model.
            if (!XLog.Assert((percentages != null) && (percentages.Length > 0), nameof(OnPresetApplyClicked), nameof(OnPresetApplyClicked))) return;
            _payoutCalculatorModel.UserAppliesPresetPercentages(percentages);
        }

        /// <summary>
        /// Adds a Money heading with the currency display checkbox, then a Prizes heading with a
        /// two-column label/control table and a full-width checkbox row.
        /// </summary>
        private void AddSettingsTable(XLayoutView layoutView)
        {
            // money heading
            {
                // own heading
                var headingTxt = Theme2.Heading("Money");
                layoutView.Add(headingTxt);

                // format money as currency checkbox
                var checkBox = Theme2.Checkbox("Display money as Currency", _payoutCalculatorModel, nameof(_payoutCalculatorModel.FormatMoneyAmountsAsCurrency));
                checkBox.Margins = checkBox.Margins.WithBottomSetTo(9);
                layoutView.Add(checkBox);
            }

            // prizes heading
            {
                // own heading
                var headingTxt = Theme2.Heading("Prizes");
                layoutView.Add(headingTxt);

                // table
                var table = CreateLabelNumericTable("SettingsTable", -2, -1);
                layoutView.Add(table);

                {
                    // valid values for drop down of the money pool sectionf increments
                    _txtPrizePoolIncrementsLabel = Theme.AddLabel(table, "Total Prize Pool increments:");
                    // The label and control are kept in fields so tournament mode can hide them;
                    // values are limited to 1 to 10000 with the list from InitPrizePoolIncrements.
                    _numericPrizePoolIncrements = AddSettingRow(table, "SettingPrizePoolIncrements", 1, 10000, _payoutCalculatorModel.PrizePoolInc, InitPrizePoolIncrements());
                    // A change writes to the model, whose PrizePoolInc notification then writes
                    // the same value back to this control and the simple view.
                    _numericPrizePoolIncrements.ValueChanged += _numericPrizePoolIncrements_ValueChanged;
                }

                {
                    // valid values for drop down of the percentage increments
                    Theme.AddLabel(table, "Prizes % increments:");
                    // The allowed range is taken from the list itself, so it runs from 0.1 to 25
                    // percent.
                    _numericPrizePercentIncrements = AddSettingRowPercent(table, "SettingPrizePercentIncrements", _payoutCalculatorModel.PrizePercentInc, InitPrizePercentIncrements());
                    _numericPrizePercentIncrements.ValueChanged += _numericPrizePercentIncrements_ValueChanged;
                }

                {
                    // valid values for drop down of the round to nearest
                    Theme.AddLabel(table, "Prizes round to nearest:");
                    // Round-to-nearest values range from PrizeMoneyUtils.MinRoundToNearest up to
                    // 10000, with preset choices from PrizeMoneyUtils.RoundToNearestArray.
                    _numericRoundToNearest = AddSettingRowMoneyInt(table, "SettingRoundToNearest", PrizeMoneyUtils.MinRoundToNearest, 10000, _payoutCalculatorModel.RoundToNearest, PrizeMoneyUtils.RoundToNearestArray());
                    _numericRoundToNearest.ValueChanged += _numericRoundToNearest_ValueChanged;
                }

                {
                    _chkEnsureFirstPrizeIsLargest = new XCheckboxView("Ensure first prize is largest");
                    _chkEnsureFirstPrizeIsLargest.Margins = new XThickness(0, 9, 0, 9);
                    _chkEnsureFirstPrizeIsLargest.BindToSource("Checked", _payoutCalculatorModel, nameof(_payoutCalculatorModel.FirstPrizeIsLargest));

                    // RowCount is used as the next free row index, and the checkbox spans both
                    // columns so it sits below the label/control pairs.
                    var row = table.RowCount;
                    table.SetCellView(row, 0, _chkEnsureFirstPrizeIsLargest);
                    table.SetColSpan(row, 0, 2);
                }
            }
        }

        private XNumericUpDownDecimal2 AddSettingRowMoneyInt(XTableLayoutView table, string name, MoneyInt minValue, MoneyInt maxValue, MoneyInt defaultValue, MoneyInt[] valueList)
        {
            // Increment is fixed at 1; ValueList supplies the preset choices offered alongside the
            // bounds.
            var numeric = new XNumericUpDownDecimal2() { WidthFillParent = true, MinValue = minValue, MaxValue = maxValue, Increment = 1, Value = defaultValue };
            numeric.ValueList = valueList;
            numeric.ValueTextAlign = XContentAlignment.MiddleCenter;
            table.Add(numeric);
            return numeric;
        }

        private XNumericUpDownDecimal1 AddSettingRowPercent(XTableLayoutView table, string name, XDecimal1 defaultValue, XDecimal1[] valueList)
        {
            // Bounds come from the smallest and largest list entries, so the list must be
            // non-empty and should contain the default value.
            var min = valueList.Min();
            var max = valueList.Max();
            var numeric = new XNumericUpDownDecimal1() { WidthFillParent = true, MinValue = min, MaxValue = max, Increment = 1, Value = defaultValue };
            numeric.ValueList = valueList;
            numeric.ValueTextAlign = XContentAlignment.MiddleCenter;
            numeric.ValueSuffix = "%";
            table.Add(numeric);
            return numeric;
        }

        private void CreateAutoPrizeCountSection()
        {
            // The panel is created with a subscription level argument, tying this section to
            // AppSubscriptionLevel.NoAds.
            var expandablePanelView = NewExpandablePanelView("Auto-Select Prizes", out var panel, AppSubscriptionLevel.NoAds);
            expandablePanelView.BindToSource("Expanded", _viewModel, nameof(_viewModel.AutoPrizeCountSectionExpanded));

            // create auto editor
            var autoPrizeCountView = new AutoPrizeCountView(ControlsViewModel, _viewModel);
            // The editor is enabled only while ControlsViewModel reports the auto prize
            // calculation feature.
            autoPrizeCountView.BindToSource("Enabled", ControlsViewModel, nameof(ControlsViewModel.UserHasFeatureAutoPrizeCalc));

            // add our panel to the section
            panel.Add(autoPrizeCountView);
            _pageLayout.Add(expandablePanelView);

            // watch when our underlying model changes
            BindAndRunNow(BlindsModel.PayoutCalculatorModel, nameof(_payoutCalculatorModel.AutoPrizeCountEnabled), () =>
            {
                panel.Enabled = _payoutCalculatorModel.AutoPrizeCountEnabled;
                UpdateHeadingSummary();
            });

            BindAndRunNow(BlindsModel.PayoutCalculatorModel, nameof(_payoutCalculatorModel.AutoPrizeCountActive), () =>
            {
                UpdateHeadingSummary();
            });

            // Shows "Enabled" only when the user has the auto prize count feature and it is
            // currently active; otherwise the summary is empty.
            void UpdateHeadingSummary()
            {
                if (!AppConfig.UserHasFeatureAutoPrizeCount)
                {
                    expandablePanelView.SummaryText = "";
                    return;
                }

                if (BlindsModel.PayoutCalculatorModel.AutoPrizeCountActive)
                    expandablePanelView.SummaryText = "Enabled";
                else
                    expandablePanelView.SummaryText = "";
            }
        }

        private void _payoutCalculatorModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Copying the model value into the control raises its change event, so _loading
                // brackets the write to suppress sending it back.
                case nameof(_payoutCalculatorModel.PrizeCount):
                    if (_numericPrizeCount == null) break;
                    _loading = true;
                    _numericPrizeCount.Value = _payoutCalculatorModel.PrizeCount;
                    _loading = false;
                    break;

                case nameof(_payoutCalculatorModel.Percentages):
                    UpdatePrizesSectionHeaderSummary();
                    break;

                case nameof(_payoutCalculatorModel.RoundToNearest):
                    if (_numericRoundToNearest == null) break;
                    // Layout is suspended around the copy so the control redraws once after the
                    // value changes.
                    SuspendLayout();
                    _numericRoundToNearest.Value = _payoutCalculatorModel.RoundToNearest;
                    ResumeLayout();
                    break;

                case nameof(_payoutCalculatorModel.PrizePoolInc):
                case nameof(_payoutCalculatorModel.PrizePercentInc):
                    // Needs the simple view and both increment controls; before the settings table
                    // and simple view exist the change is ignored.
                    if (_prizePoolSimpleView == null || _numericPrizePoolIncrements == null || _numericPrizePercentIncrements == null) break;
                    SuspendLayout();
                    UpdateIncText();
                    // Writing these values may raise the controls' ValueChanged, which writes the
                    // same values back to the model.
                    _numericPrizePoolIncrements.Value = _payoutCalculatorModel.PrizePoolInc;
                    _numericPrizePercentIncrements.Value = _payoutCalculatorModel.PrizePercentInc;
                    ResumeLayout();
                    break;

                case nameof(_payoutCalculatorModel.ShowTournamentView):
                    ShowSimpleOrTournamentView();
                    break;

                case nameof(_payoutCalculatorModel.PrizePool):
                    UpdateMoneySectionHeaderSummary();
                    break;

                // The formatted summary depends on the currency setting as well as the amount, so
                // both changes refresh it.
                case nameof(_payoutCalculatorModel.FormatMoneyAmountsAsCurrency):
                    UpdateMoneySectionHeaderSummary();
                    break;
            }
        }

        private void _numericPrizeCount_ValueChanged(object? sender, EventArgs e)
        {
            SuspendLayout();
            // Skipped while _loading, so only genuine user edits reach the model; the control's
            // value is truncated to an int.
            if (!_loading)
            {
                _payoutCalculatorModel.UserChangesPrizeCountTo((int) _numericPrizeCount.Value);
            }
            ResumeLayout();
        }

        private void _numericPrizePoolIncrements_ValueChanged(object? sender, EventArgs e)
        {
            SuspendLayout();
            // Pool increment list values are whole numbers up to 1000, so the int cast keeps them
            // exact.
            _payoutCalculatorModel.PrizePoolInc = (int) _numericPrizePoolIncrements.Value;
            ResumeLayout();
        }

        private void _numericPrizePercentIncrements_ValueChanged(object? sender, EventArgs e)
        {
            SuspendLayout();
            _payoutCalculatorModel.PrizePercentInc = _numericPrizePercentIncrements.Value;
            ResumeLayout();
        }


        /// <summary>
        /// Each mode button sets ShowTournamentView and expands the money panel so the newly shown
        /// view is visible; the visibility switch itself happens when the model's change
        /// notification reaches ShowSimpleOrTournamentView.
        /// </summary>
        protected override void OnButtonBarClicked(XView btn)
        {
            if (btn == _btnTournament)
            {
                _payoutCalculatorModel.ShowTournamentView = true;
                _moneyExpandablePanelView.Expanded = true;
            }
            else if (btn == _btnSimple)
            {
                _payoutCalculatorModel.ShowTournamentView = false;
                _moneyExpandablePanelView.Expanded = true;
            }

            base.OnButtonBarClicked(btn);
        }

        // helper: inits the list of valid prize pool increments
        private long[] InitPrizePoolIncrements()
        {
            // Built once and reused; the values ascend from 1 to 1000 and feed the pool increments
            // value list.
            if (_validPrizePoolIncrements == null)
            {
                _validPrizePoolIncrements = new long[] { 1, 2, 5, 10, 15, 20, 25, 30, 40, 50, 60, 70, 80, 90, 100, 500, 1000 };
            }
            return _validPrizePoolIncrements;
        }

        // helper: inits the list of valid prize percent increments
        private XDecimal1[] InitPrizePercentIncrements()
        {
            if (_validPrizePercentIncrements == null)
            {
                // Built once and reused; the values ascend from 0.1 to 25, which also sets the
                // percent control's minimum and maximum.
                _validPrizePercentIncrements = new XDecimal1[] { 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 25 };
            }
            return _validPrizePercentIncrements;
        }

    }
}
