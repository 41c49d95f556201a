/*
 * Builds the money and prizes page the first time it appears: the static constructor sets shared
 * colors and derives font sizes and padding from the platform default, and the first-appearance
 * hook adds six expandable sections to _pageLayout in a fixed order. Once they are added, it
 * removes the loading message and then switches to the UI thread to show either the simple or the
 * tournament view. The prizes section combines a prize-count row, a percentages editor bound to
 * _payoutCalculatorModel and a presets table. Helper methods build the label/numeric tables and
 * numeric rows that these sections use.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Prizes;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney
{
	public partial class MoneyAndPrizesPage : XPageBaseView
	{
		XTableLayoutView _settingsTable;
		/// <summary>
		/// Filled lazily by InitRoundings and then reused.
		/// </summary>
		long[] _validRoundings;

		/// <summary>
		/// Sizes scale from XPlatform.DefaultFontSize; with a default of 10, money and Header2
		/// fonts are 12, Header1 is 15, side padding is 10 and top/bottom padding is 5, with int
		/// casts truncating any fraction.
		/// </summary>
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

		protected override void OnFirstAppearanceBackgroundThread()
		{
            // Each AddSection call appends to _pageLayout, so the order of these calls is the
            // order of the sections on the page.
            AddSection(_pageLayout, CreatePrizePoolTournament );

            AddSection(_pageLayout, CreatePrizePoolSimple);

            AddSection(_pageLayout, CreatePrizesSection);

            AddSection(_pageLayout, CreateDisplayFormatSection);

            AddSection(_pageLayout, CreateAutoPrizeCountSection);

            AddSection(_pageLayout, CreateSettingsSection);

            RemoveLoadingMessage(_pageLayout);

            // Runs only after every section exists, and waits, so this method returns only once
            // the simple or tournament view has been chosen.
            XObject.RunOnUIThreadAndWait( () => {
				ShowSimpleOrTournamentView();
			});
        }

	    void CreatePrizesSection()
        {
			XTableLayoutView layoutView;

            _prizesExpandablePanelView = NewExpandablePanelView("Prizes",
                out layoutView);
			// The panel's expanded state is tied to the view model property, not held only in the
			// control.
			_prizesExpandablePanelView.BindToSource("Expanded", _viewModel, "PrizesSectionExpanded");

            AddNumPrizesSetting(layoutView);

            AddPrizeTable(layoutView);

			AddPrizePercentagesPresetsTable(layoutView);

            UpdatePrizesSectionHeaderSummary();

            _pageLayout.Add(_prizesExpandablePanelView);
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

		/// <summary>
		/// Layout is suspended while the model's rounding changes, so any layout work it triggers
		/// happens once at ResumeLayout; the numeric value is cast to int.
		/// </summary>
		private void _numericRoundToNearest_ValueChanged(object sender, EventArgs e)
        {
			SuspendLayout();
			{
				_payoutCalculatorModel.RoundToNearest = (int)_numericRoundToNearest.Value;
			}
			ResumeLayout();
        }

        /// <summary>
        /// Returns a two-column table with middle-left cells, whose column 0 and column 1 widths
        /// are passed straight from labelWidth and numericWidth.
        /// </summary>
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

        void AddPrizeTable(XLayoutView parentLayout)
        {
            _prizePercentagesEditorView = new PrizePercentagesEditorView(_payoutCalculatorModel);
			_prizePercentagesEditorView.Padding = new XThickness( 12, 6, 12, 6 );

            parentLayout.Add(_prizePercentagesEditorView);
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

            // The prize count runs from 1 to 10 and starts at the model's current PrizeCount.
            _numericPrizeCount = AddSettingRow(table, "SettingPrizeCount",
                1, // min prizes
                10, // max prizes
                _payoutCalculatorModel.PrizeCount );

			// The handler is attached after AddSettingRow has set the start value.
			_numericPrizeCount.ValueChanged += _numericPrizeCount_ValueChanged;

            // Replaces the widths given when the table was created.
            table.SetColumnWidths(-1, -1, -2);
            table.Padding = new XThickness(PaddingLeftRight, 0, PaddingLeftRight, PaddingTopBottom);
            table.Margins = new XThickness(0, PaddingTopBottom, 0, PaddingTopBottom);
            table.Borders = new XThickness( 0, 0, 0, 1 );
			table.BorderColor = Color.LightGray;
        }

        /// <summary>
        /// Creates a numeric control with step 1 and adds it as the next cell of parentTable;
        /// valueList defaults to null, and any name containing "percent" in any case gets a "%"
        /// suffix, so "SettingPrizeCount" gets none.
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
        /// The first call builds the list of roundings; later calls return that same array, so
        /// every caller shares one instance.
        /// </summary>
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
