using System;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes;
using BrameVan.BlindsAreUp.Views.Settings;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Prizes;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney
{
	public class MoneyAndPrizesPage : XPageBaseView
	{
		MoneyAndPrizesPageModel _viewModel;
		XBlindsModel _payoutCalculatorModel;

		XLayoutView _pageLayout;
		XTableLayoutView _settingsTable;
		XTextView _txtPrizePoolIncrementsLabel;
        XExpandablePanelView _moneyExpandablePanelView;
        XTableLayoutView _moneyLayoutView;
		XPrizePoolSimpleView _prizePoolSimpleView;
		XPrizePoolTournamentView2 _prizePoolTournamentView;
		XExpandablePanelView _prizesExpandablePanelView;
        PrizePercentagesEditorView _prizePercentagesEditorView;
		XTextView    _presetsHeading;
		XTableLayoutView _presetsTable;
		XTextView[] _presetTableLabels;
		XTextView[] _presetTablePercentages;
		XCustomButton[] _presetTableButtons;
		XCustomButton _btnTournament;
		XCustomButton _btnSimple;
		bool _loading;

		XNumericUpDown _numericPrizeCount;
        XNumericUpDown _numericRoundToNearest;
        XNumericUpDown _numericPrizePoolIncrements;
        XNumericUpDown _numericPrizePercentIncrements;
		XCheckboxView _chkEnsureFirstPrizeIsLargest;

		long[] _validPrizePoolIncrements;
		long[] _validPrizePercentIncrements;
		long[] _validRoundings;

		static MoneyAndPrizesPage()
		{
			SectionHeaderBackColor = Color.Green;
			Header1BackColor = Color.LightGray;
            ErrorBackColor = Color.LightPink;

			NormalFontSize = XPlatform.DefaultFontSize;
			MoneyFontSize = NormalFontSize * 1.2f;
			Header1FontSize = NormalFontSize * 1.5f;
			Header2FontSize = NormalFontSize * 1.2f;
			PaddingLeftRight = (int)NormalFontSize;
			PaddingTopBottom = (int)(NormalFontSize / 2);
		}

		public MoneyAndPrizesPage(XPagesViewModel controlsViewModel )
			: base("MoneyAndPrizesPage", controlsViewModel )
		{
			_viewModel = new MoneyAndPrizesPageModel();
			Title = "Money and Prizes";

            _payoutCalculatorModel = controlsViewModel.BlindsModel.PayoutCalculatorModel;
            _payoutCalculatorModel.PropertyChanged += _payoutCalculatorModel_PropertyChanged;

            _pageLayout = new XLinearLayoutView("PageLayout");
            _pageLayout.WidthFillParent = true;
            _pageLayout.VerticalScrolling = true;

            AddLoadingMessage(_pageLayout);

            ContentView = _pageLayout;

            AppConfig.SubscriptionLevel.Changed += UpdatePrizesSectionHeaderSummary;
		}

		protected override void InitButtonBarButtons()
		{
			ButtonBar.AddEmptySpace();
			_btnSimple = (XCustomButton)ButtonBar.AddSmallButton("Simple");
			_btnTournament = (XCustomButton)ButtonBar.AddSmallButton("Tournament");
		}

		public override void Focus()
		{
			base.Focus();
		}

		/// <summary>
		/// Sections are built in this order on a background thread. The money panel made by
		/// CreatePrizePoolTournament must exist before CreatePrizePoolSimple adds its view to the
		/// same panel.
		/// </summary>
		protected override void OnFirstAppearanceBackgroundThread()
		{
            AddSection(_pageLayout, CreatePrizePoolTournament );

            AddSection(_pageLayout, CreatePrizePoolSimple);

            AddSection(_pageLayout, CreatePrizesSection);

            AddSection(_pageLayout, CreateDisplayFormatSection);

            AddSection(_pageLayout, CreateAutoPrizeCountSection);

            AddSection(_pageLayout, CreateSettingsSection);

            RemoveLoadingMessage(_pageLayout);

            // Views are created off the UI thread, so the final visibility pass is run on the UI
            // thread once every section exists.
            XObject.RunOnUIThreadAndWait( () => {
				ShowSimpleOrTournamentView();
			});
        }

        void CreatePrizePoolTournament()
        {
            _moneyExpandablePanelView = NewExpandablePanelView("",
                out _moneyLayoutView);
			_moneyExpandablePanelView.BindToSource("Expanded", _viewModel, "MoneySectionExpanded");

			_moneyLayoutView.Padding = new XThickness( 0, 0, 0, 9 );

			_pageLayout.Add(_moneyExpandablePanelView);

			_prizePoolTournamentView = new XPrizePoolTournamentView2(BlindsModel);
			_moneyLayoutView.Add(_prizePoolTournamentView);
            UpdateMoneySectionHeaderSummary();

			ShowSimpleOrTournamentView();
        }

		void CreatePrizePoolSimple()
		{
			_prizePoolSimpleView = new XPrizePoolSimpleView(_payoutCalculatorModel);

			_prizePoolSimpleView.SimplePrizePoolIncrement = _payoutCalculatorModel.PrizePoolInc;

            // Relies on CreatePrizePoolTournament having run first; without the shared money
            // layout the simple view has nowhere to go and is left out.
            if (!XLog.AssertNotNull(_moneyLayoutView, "_moneyLayoutView"))
                return;
            _moneyLayoutView.Add(_prizePoolSimpleView);

			ShowSimpleOrTournamentView();
		}

	    void CreatePrizesSection()
        {
			XTableLayoutView layoutView;

            _prizesExpandablePanelView = NewExpandablePanelView("Prizes",
                out layoutView);
			_prizesExpandablePanelView.BindToSource("Expanded", _viewModel, "PrizesSectionExpanded");

            AddNumPrizesSetting(layoutView);

            AddPrizeTable(layoutView);

			AddPrizePercentagesPresetsTable(layoutView);

            UpdatePrizesSectionHeaderSummary();

            _pageLayout.Add(_prizesExpandablePanelView);
        }

        /// <summary>
        /// The section is created for the NoAds subscription level. Its panel is enabled only while
        /// auto prize count is enabled in the model, and its summary reads "Enabled" only when the
        /// user has the feature and it is active.
        /// </summary>
        void CreateAutoPrizeCountSection()
        {
            XPanelView panel;

			var expandablePanelView = NewExpandablePanelView("Auto-Select Prizes",
                out panel, AppSubscriptionLevel.NoAds);
			expandablePanelView.BindToSource("Expanded", _viewModel, "AutoPrizeCountSectionExpanded");

            var autoPrizeCountView = new AutoPrizeCountView(ControlsViewModel, _viewModel);
            autoPrizeCountView.BindToSource("Enabled", ControlsViewModel, "UserHasFeatureAutoPrizeCalc");
			panel.Add(autoPrizeCountView);

			_pageLayout.Add(expandablePanelView);

			void updateSummaryText()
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

            Action updateView = () =>
            {
				panel.Enabled = _payoutCalculatorModel.AutoPrizeCountEnabled;

				updateSummaryText();
            };

            Bind(BlindsModel.PayoutCalculatorModel, "AutoPrizeCountEnabled", updateView);
            Bind(BlindsModel.PayoutCalculatorModel, "AutoPrizeCountActive", updateSummaryText);
        }

        void CreateSettingsSection()
        {
			XExpandablePanelView panel;
            XTableLayoutView layout;

            panel = NewExpandablePanelView("Settings", out layout);
			panel.BindToSource("Expanded", _viewModel, "SettingsSectionExpanded");

			AddSettingsTable(layout);

            _pageLayout.Add(panel);
        }

		private void _payoutCalculatorModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "ShowTournamentView":
					ShowSimpleOrTournamentView();
					break;
				case "PrizeCount":
					// The _loading guard stops the numeric's ValueChanged handler from calling
					// UserChangesPrizeCountTo while the control is only being synced to a model
					// change, so a model update is not echoed back as a user action.
					_loading = true;
					_numericPrizeCount.Value = _payoutCalculatorModel.PrizeCount;
					_loading = false;
					break;
				// A new percentage set changes the header summary; the presets table is refreshed
				// by its own binding.
				case "Percentages":
					UpdatePrizesSectionHeaderSummary();
					break;
				case "RoundToNearest":
					SuspendLayout();
					_numericRoundToNearest.Value = _payoutCalculatorModel.RoundToNearest;
					ResumeLayout();
					break;
				// Both increment values are refreshed together whichever one changed, and the
				// simple view gets the new prize pool step.
				case "PrizePoolInc":
				case "PrizePercentInc":
					SuspendLayout();
					UpdateIncText();
					_numericPrizePoolIncrements.Value = _payoutCalculatorModel.PrizePoolInc;
                    _numericPrizePercentIncrements.Value = _payoutCalculatorModel.PrizePercentInc;
					ResumeLayout();
					break;
                case "PrizePool":
                    UpdateMoneySectionHeaderSummary();
					break;
			}
		}

		private void _numericPrizeCount_ValueChanged(object sender, EventArgs e)
		{
			SuspendLayout();
			// Skipped while _loading, so only edits made by the user reach the model; setting the
			// value from the model must not count as a user change of the prize count.
			if (!_loading)
				_payoutCalculatorModel.UserChangesPrizeCountTo((int)_numericPrizeCount.Value);
			ResumeLayout();
		}

		private void _numericRoundToNearest_ValueChanged(object sender, EventArgs e)
        {
			SuspendLayout();
			{
				_payoutCalculatorModel.RoundToNearest = (int)_numericRoundToNearest.Value;
			}
			ResumeLayout();
        }

		private void _numericPrizePoolIncrements_ValueChanged(object sender, EventArgs e)
		{
			SuspendLayout();
			_payoutCalculatorModel.PrizePoolInc = (int)_numericPrizePoolIncrements.Value;
			ResumeLayout();
		}

		private void _numericPrizePercentIncrements_ValueChanged(object sender, EventArgs e)
		{
			SuspendLayout();
			_payoutCalculatorModel.PrizePercentInc = (int)_numericPrizePercentIncrements.Value;
			ResumeLayout();
		}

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

		/// <summary>
		/// Can be called from the background thread that builds the sections as well as from model
		/// events, so it re-enters itself on the UI thread and waits before touching any view.
		/// </summary>
		void ShowSimpleOrTournamentView()
		{
			if (!XLog.AssertOnUIThread())
			{
				XObject.RunOnUIThreadAndWait(ShowSimpleOrTournamentView);
				return;
			}

			SuspendLayout();

			bool showTournamentView = _payoutCalculatorModel.ShowTournamentView;

			_moneyExpandablePanelView.Text = showTournamentView ? "Money - Tournament" : "Money - Simple";

			// The section builders run one after another and each calls this method, so any of
			// these views may still be null; each is touched only once it exists.
			if (_prizePoolSimpleView != null)
				_prizePoolSimpleView.Visible = !showTournamentView;

			if (_prizePoolTournamentView != null)
				_prizePoolTournamentView.Visible = showTournamentView;

			// The prize pool increment setting only applies to the simple view, so its label and
			// numeric are hidden while the tournament view is shown.
			if (_txtPrizePoolIncrementsLabel != null)
				_txtPrizePoolIncrementsLabel.Visible = !showTournamentView;

			if (_numericPrizePoolIncrements != null)
				_numericPrizePoolIncrements.Visible = !showTournamentView;

			_btnSimple.Font.Bold = !showTournamentView;
			_btnSimple.Selected = !showTournamentView;
			_btnTournament.Font.Bold = showTournamentView;
			_btnTournament.Selected = showTournamentView;

			ResumeLayout();
		}

        XTableLayoutView CreateLabelNumericTable(string tableName, float labelWidth, float numericWidth)
        {
            XTableLayoutView table;

            table = new XTableLayoutView(tableName);
            table.WidthFillParent = true;
            table.ColumnCount = 2;
            table.DefaultCellAlignment = XContentAlignment.MiddleLeft;

            table.Padding = new XThickness(PaddingLeftRight, 0);

            table.SetColumnWidth(0, labelWidth);
            table.SetColumnWidth(1, numericWidth);

            return table;
        }

        /// <summary>
        /// Returns early until the money panel is built, and reposts itself to the UI thread when a
        /// PrizePool change arrives on another thread. The pool is shown with group separators and
        /// no decimals, e.g. 12500 shows as "12,500" under an English culture.
        /// </summary>
        void UpdateMoneySectionHeaderSummary()
        {
            if (_moneyExpandablePanelView == null)
                return;

            if (XObject.PostIfNotOnUIThread(UpdateMoneySectionHeaderSummary))
                return;

			long prizePool = _payoutCalculatorModel.PrizePool;
            _moneyExpandablePanelView.SummaryText = string.Format("{0:N0}", prizePool);
        }

        void AddPrizeTable(XLayoutView parentLayout)
        {
            _prizePercentagesEditorView = new PrizePercentagesEditorView(_payoutCalculatorModel);
			_prizePercentagesEditorView.Padding = new XThickness( 12, 6, 12, 6 );

            parentLayout.Add(_prizePercentagesEditorView);
        }

        /// <summary>
        /// Builds a summary such as "50% 30% 20%" from the first PrizeCount entries of the current
        /// percentages. It is also hooked to subscription level changes, so it returns early until
        /// the prizes panel exists and reposts itself when called off the UI thread.
        /// </summary>
        void UpdatePrizesSectionHeaderSummary()
        {
            if (_prizesExpandablePanelView == null)
                return;

            if (XObject.PostIfNotOnUIThread(UpdatePrizesSectionHeaderSummary))
                return;

            int prizeCount = _payoutCalculatorModel.PrizeCount;
            int[] percentagesArray = _payoutCalculatorModel.GetCurrentPercentagesArray();

			StringBuilder sb = new StringBuilder();
            if (!XLog.AssertNotNull(percentagesArray, "percentagesArray"))
                return;
            // The array may hold more entries than there are prizes; only the first PrizeCount are
            // shown. A shorter array is reported and the summary is left unchanged.
            if (!XLog.Assert(percentagesArray.Length >= prizeCount))
                return;
            for (int i = 0; i < prizeCount; i++)
            {
				int percent = percentagesArray[i];

                if (i > 0)
                    sb.Append(" ");
                sb.Append(percent);
                sb.Append('%');
            }
            _prizesExpandablePanelView.SummaryText = sb.ToString();
        }

		void UpdateIncText()
		{
			_prizePoolSimpleView.SimplePrizePoolIncrement = _payoutCalculatorModel.PrizePoolInc;
		}

		void AddPrizePercentagesPresetsTable(XLayoutView parentLayout)
		{
			// Three preset rows are always created; rows with no matching preset for the current
			// prize count are hidden by UpdatePrizePercentagesPresetsTable rather than removed.
			const int NumPresets = 3;

			_presetsHeading = BrameVan.BlindsAreUp.Theme2.HeadingDivider("Presets");
			_presetsHeading.Padding = new XThickness(3 + PaddingLeftRight, 0);
			parentLayout.Add(_presetsHeading);

			_presetsTable = NewPanelTable(false, true);
			_presetsTable.WidthFillParent = false;
			_presetsTable.Padding = _presetsTable.Padding.WithTopSetTo(0);

			_presetTableLabels = new XTextView[NumPresets];
			_presetTablePercentages = new XTextView[NumPresets];
			_presetTableButtons = new XCustomButton[NumPresets];

			float fontSize = FontSize * 0.8f;
            for (int i = 0; i < 3; i++)
            {
				_presetTableLabels[i] = new XTextView("[Label]");
				_presetTablePercentages[i] = new XTextView("[Percentages]")
				{
					Margins  = new XThickness( 9, 3 )
				};
				_presetTableButtons[i] = new XCustomButton("Apply")
				{
					FontSize = fontSize
				};
				// The handler receives the sender, so each button carries its own percentages key
				// and one handler serves all rows.
				_presetTableButtons[i].Click += (object s, XViewUIEventArgs e) =>
				{
					OnPresetApplyClicked(s as XCustomButton);
				};

                int col;

                col = 0;
				_presetsTable.SetCellView(i, col, _presetTableLabels[i], XContentAlignment.MiddleRight);

                col++;
                _presetsTable.SetCellView(i, col, _presetTablePercentages[i], XContentAlignment.MiddleLeft);

                col++;
				_presetsTable.SetCellView(i, col, _presetTableButtons[i], XContentAlignment.MiddleLeft);
			}
			_presetsTable.SetColumnWidths(-1, -2, -1);
			_presetsTable.SetAllRowHeights(-1);

			parentLayout.Add(_presetsTable);

			Bind(_payoutCalculatorModel, "PrizeCount", UpdatePrizePercentagesPresetsTable);
			Bind(_payoutCalculatorModel, "Percentages", UpdatePrizePercentagesPresetsTable);
		}

		/// <summary>
		/// Refills the preset rows for the current prize count. The preset that matches the current
		/// percentages is shown bold and its Apply button disabled, since applying it again would
		/// change nothing.
		/// </summary>
		void UpdatePrizePercentagesPresetsTable()
		{
			SuspendLayout();
			{
				int numPrizes = _payoutCalculatorModel.PrizeCount;
				string currentPercentagesKey = _payoutCalculatorModel.Percentages;

				List<XPrizePercentagesPreset> presets = XPrizePercentages.GetPrizePercentagesPresets(numPrizes);
				for (int i = 0; i < 3; i++)
				{
                    bool bSomethingToDisplay = false;

					if (presets != null && i < presets.Count)
					{
						var preset = presets[i];

						var percentages = preset.Percentages;
						_presetTableLabels[i].Text = preset.Description + ":";
						_presetTablePercentages[i].Text = preset.PercentagesDisplayText;
						_presetTablePercentages[i].BoldFont = currentPercentagesKey == percentages;
						// The key is stored on the button and read back in OnPresetApplyClicked.
						_presetTableButtons[i].SetProperty("Percentages", percentages);
						_presetTableButtons[i].Enabled = currentPercentagesKey != percentages;

                        bSomethingToDisplay = true;
					}

                    // Set on every pass, so the heading's visibility follows the last row: it
                    // shows when a third preset exists. With fewer than three presets it is hidden
                    // along with that row.
                    _presetsHeading.Visible = bSomethingToDisplay;
                    _presetTableLabels[i].Visible = bSomethingToDisplay;
                    _presetTablePercentages[i].Visible = bSomethingToDisplay;
                    _presetTableButtons[i].Visible = bSomethingToDisplay;
				}
			}
			ResumeLayout();
		}

		void OnPresetApplyClicked(XCustomButton btn)
		{
			if ( !XLog.AssertArgumentNotNull( btn, "btn" ) )
				return;

			// An empty key means the row was never filled from a preset, so nothing is applied.
			string percentagesKey = btn.StringProperty("Percentages");
			if ( !XLog.Assert( !string.IsNullOrEmpty( percentagesKey ) ) )
				return;

			_payoutCalculatorModel.UserAppliesPresetPercentages(percentagesKey);
		}

		void CreateDisplayFormatSection()
		{
            XExpandablePanelView panel;
            XTableLayoutView layout;

            panel = NewExpandablePanelView("Display Format - Money",
                out layout);
			panel.BindToSource( "Expanded", _viewModel, "DisplayFormatSectionExpanded" );

            layout.Add(Theme2.Heading("Display Format for Money and Prizes"));

			XCheckboxView chk = Theme2.Checkbox("Display money as Currency", _payoutCalculatorModel, "FormatMoneyAmountsAsCurrency");
			chk.Margins = chk.Margins.WithBottomSetTo(9);
			layout.Add(chk);

            _pageLayout.Add(panel);
		}

        void AddNumPrizesSetting(XLayoutView parentLayout)
        {
            XTableLayoutView table;
            XTextView label1;

            table = CreateLabelNumericTable("PrizeCountTable", -2, -1);
            parentLayout.Add(table);

            label1 = new XTextView("Number of prizes: ");
            label1.BoldFont = true;
            table.Add(label1);

            // Prize count runs from 1 to 10 in steps of 1, with no value list.
            _numericPrizeCount = AddSettingRow(table, "SettingPrizeCount",
                1, // min prizes
                10, // max prizes
                _payoutCalculatorModel.PrizeCount );

			_numericPrizeCount.ValueChanged += _numericPrizeCount_ValueChanged;

            table.SetColumnWidths(-1, -1, -2);
            table.Padding = new XThickness(PaddingLeftRight, 0, PaddingLeftRight, PaddingTopBottom);
            table.Margins = new XThickness(0, PaddingTopBottom, 0, PaddingTopBottom);
            table.Borders = new XThickness( 0, 0, 0, 1 );
			table.BorderColor = Color.LightGray;
        }

        void AddSettingsTable(XLayoutView parentLayout)
        {
            XTextView label1;

            _settingsTable = CreateLabelNumericTable("SettingsTable", -2, -1);
            parentLayout.Add(_settingsTable);

            _txtPrizePoolIncrementsLabel = 
                Theme.AddLabel(_settingsTable, "Total Prize Pool increments:");

            _numericPrizePoolIncrements = AddSettingRow(_settingsTable, "SettingPrizePoolIncrements",
                1, // min
                10000, // max
                _payoutCalculatorModel.PrizePoolInc, 
                InitPrizePoolIncrements());
            _numericPrizePoolIncrements.ValueChanged += _numericPrizePoolIncrements_ValueChanged;

            label1 = Theme.AddLabel(_settingsTable, "Prizes % increments:");

            _numericPrizePercentIncrements = AddSettingRow(_settingsTable, "SettingPrizePercentIncrements",
                1, // min
                25, // max
                _payoutCalculatorModel.PrizePercentInc,
                InitPrizePercentIncrements());
            _numericPrizePercentIncrements.ValueChanged += _numericPrizePercentIncrements_ValueChanged;

            label1 = Theme.AddLabel(_settingsTable, "Prizes round to nearest:");

            _numericRoundToNearest = AddSettingRow(_settingsTable, "SettingRoundToNearest",
                1,
                10000,
                _payoutCalculatorModel.RoundToNearest,
                InitRoundings());
            _numericRoundToNearest.ValueChanged += _numericRoundToNearest_ValueChanged;

            _chkEnsureFirstPrizeIsLargest = new XCheckboxView("Ensure first prize is largest");
            _chkEnsureFirstPrizeIsLargest.Margins = new XThickness(0, 9, 0, 9);
            _chkEnsureFirstPrizeIsLargest.BindToSource("Checked", _payoutCalculatorModel, "FirstPrizeIsLargest");
            // The checkbox goes on a new row past the label and numeric rows and spans both
            // columns.
            int idx = _settingsTable.RowCount;
            _settingsTable.SetCellView(idx, 0, _chkEnsureFirstPrizeIsLargest);
            _settingsTable.SetColSpan(idx, 0, 2);

			_settingsTable.Borders = new XThickness( 0, 0, 0, 1 );
        }

        /// <summary>
        /// When valueList is given it is passed to the numeric as the allowed steps within
        /// minValue..maxValue. A name containing "percent" in any case gets a "%" suffix, which is
        /// how the prize percent increment shows as e.g. "5%".
        /// </summary>
        XNumericUpDown AddSettingRow(XTableLayoutView parentTable, string numericUpDownName,
            int minValue, int maxValue, int value,
            long[] valueList = null)
        {
            XNumericUpDown numeric;

            numeric = new XCustomNumericUpDown(numericUpDownName);
            numeric.WidthFillParent = true;
            numeric.MinValue = minValue;
            numeric.MaxValue = maxValue;
            numeric.Increment = 1;
            numeric.Value = value;
            numeric.ValueList = valueList;
            numeric.ValueTextAlign = XContentAlignment.MiddleCenter;
            if (numericUpDownName.ToLower().Contains("percent"))
                numeric.ValueSuffix = "%";

            parentTable.Add(numeric);

            return numeric;
        }

        /// <summary>
        /// The value lists are built on first use and the same array is returned on every later
        /// call.
        /// </summary>
        long[] InitPrizePoolIncrements()
        {
			if (_validPrizePoolIncrements == null)
				_validPrizePoolIncrements = new long[]
				{
					1, 2, 5, 10, 15, 20, 25, 30, 40, 50, 60, 70, 80, 90, 100, 500, 1000
				};
            return _validPrizePoolIncrements;
        }

        long[] InitPrizePercentIncrements()
        {
			if (_validPrizePercentIncrements == null)
				_validPrizePercentIncrements = new long[]
				{
					1, 2, 5, 10, 20, 25
				};
            return _validPrizePercentIncrements;
        }

        long[] InitRoundings()
        {
            if (_validRoundings == null)
                _validRoundings = new long[]
				{
					1, 2, 5, 10, 20, 25, 50, 100
				};
            return _validRoundings;
        }
    }
}
