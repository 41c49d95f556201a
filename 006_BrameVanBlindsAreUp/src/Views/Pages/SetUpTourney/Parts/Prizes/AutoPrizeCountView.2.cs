using System.Collections.Generic;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Prizes;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes {
	public partial class AutoPrizeCountView : XLinearLayoutView {
        /// <summary>
        /// Builds the auto prize count panel: the check box and places-paid radio buttons, a table
        /// of entry ranges per prize count, an editor for custom thresholds, and the example payout
        /// list. _loading stays true until the first delayed table refresh finishes, so numeric
        /// changes made while the view is being filled are not written back to the model.
        /// </summary>
        public AutoPrizeCountView(XPagesViewModel controlsViewModel, MoneyAndPrizesPageModel moneyAndPrizesPageModel) {
            _loading = true;

            _blindsModel = controlsViewModel.BlindsModel;
            _moneyAndPrizesPageModel = moneyAndPrizesPageModel;

            var model = _blindsModel.PayoutCalculatorModel;

            _chkAutoPrizeCountSelected = Theme2.CheckboxHeading("Automatically select number of prizes");
                _chkAutoPrizeCountSelected.BindToSource("Checked", model, nameof(model.AutoPrizeCountSelected), null);
                _chkAutoPrizeCountSelected.BindToSource("Enabled", controlsViewModel, nameof(controlsViewModel.UserHasFeatureAutoPrizeCalc), null);

            Add(_chkAutoPrizeCountSelected);
            Add(Theme2.Text("Top places paid:"));

            _btnResetCustom = new XCustomButton("", DoResetCustom);
                _btnResetCustom.GoneWhenNotVisible = false;
                _btnResetCustom.Margins = new XThickness(9, 6, 0, 0);
                _btnResetCustom.Padding = new XThickness(12, 2);
                _btnResetCustom.FontSize *= 0.9F;
                _btnResetCustom.BindToSource("Enabled", model, nameof(model.AutoPrizeCountActive), null);

            var placesPaidLayout = new XLinearLayoutView(XOrientation.Horizontal);
                placesPaidLayout.Margins = placesPaidLayout.Margins.WithBottomSetTo(6);
                placesPaidLayout.BindToSource("Enabled", model, nameof(model.AutoPrizeCountActive), null);
                placesPaidLayout.Add(Theme2.RadioButton("10%"));
                placesPaidLayout.Add(Theme2.RadioButton("15%"));
                placesPaidLayout.Add(Theme2.RadioButton("20%"));
                placesPaidLayout.Add(Theme2.RadioButton("25%"));
                placesPaidLayout.Add(Theme2.RadioButton("Custom"));
                placesPaidLayout.Add(_btnResetCustom);

            Add(placesPaidLayout);

            // XEnumIntConverter maps the radio index to XPlacesPaid, so the order of the radio
            // buttons added above must match the enum order, with Custom after the four
            // percentages.
            var radio = new XRadioButtonGroup(new XEnumIntConverter(typeof(XPlacesPaid)));
                radio.AddRadioButtonsFrom(placesPaidLayout);
                radio.BindToSource("CheckedIndexEnum", model, nameof(model.PlacesPaid), null);

            _placesPaidTable = new XTableLayoutView();
                _placesPaidTable.WidthFillParent = true;
                _placesPaidTable.Margins = new XThickness(9, 3, 0, 9);
                _placesPaidTable.Borders = new XThickness(1, 1, 0, 0);

                _placesPaidTable.SetCellView(0, 0, PlacesPaidTextView(0, "Entries"));
                _placesPaidTable.SetCellView(0, 1, PlacesPaidTextView(0, "Number\nof prizes"));

                // Row 0 holds the headers, so prize count N lives in row N. Every possible row is
                // created up front and UpdateTables only rewrites text and colours.
                for(int row=1; row <= XPlacesPaidArrays.ABSOLUTE_MAX_PRIZES; row++) {
                    _placesPaidTable.SetCellView(row, 0, PlacesPaidTextView(row));
                    _placesPaidTable.SetCellView(row, 1, PlacesPaidTextView(row));
                }

            _txtCustomPlacesLabel = Theme2.Text();
                _txtCustomPlacesLabel.MarginsAll = 9;

            // The real limits for the value are set later by UpdateCustomNumericMinMax, based on
            // the neighbouring thresholds of the highlighted prize.
            _numericCustomPlacesPaid = Theme2.NumericUpDownInt(minValue: 1, maxValue: XPlacesPaidArrays.ABSOLUTE_MAX_ENTRIES);
                _numericCustomPlacesPaid.Margins = new XThickness(12, 0, 12, 6);
                _numericCustomPlacesPaid.ValueChanged += _numericCustomPlacesPaid_ValueChanged;
            
            _layoutCustomPlacesPaid = new XTableLayoutView();
                _layoutCustomPlacesPaid.Margins = new XThickness(0, 0, 0, 9);
                _layoutCustomPlacesPaid.BordersAll = 1;

                _layoutCustomPlacesPaid.Add(_txtCustomPlacesLabel);
                _layoutCustomPlacesPaid.Add(_numericCustomPlacesPaid);

                _numericCustomPlacesPaid.BindToSource("Enabled", model, nameof(model.AutoPrizeCountActive), null);

            _minimumPrizeListView = new MinimumPrizeListView(_blindsModel);
                _minimumPrizeListView.Margins = new XThickness(0, 0, 0, 0);

            var layoutRight = new XLinearLayoutView(XOrientation.Vertical);
                layoutRight.Margins = new XThickness(9, 3, 3, 9);

                layoutRight.Add(_layoutCustomPlacesPaid);
                layoutRight.Add(_minimumPrizeListView);

            var tableLayout = new XTableLayoutView();

                tableLayout.WidthFillParent = true;
                tableLayout.SetCellView(0, 0, _placesPaidTable);
                tableLayout.SetCellView(0, 1, layoutRight);
                tableLayout.SetColumnWidths(-1F, -2F);
                tableLayout.SetCellAlignment(_placesPaidTable, XContentAlignment.TopCenter);
                tableLayout.SetCellAlignment(layoutRight, XContentAlignment.TopLeft);

                Add(tableLayout);

            // These bindings are strong (weak: false), so the models keep this view alive while
            // they are alive.
            Bind(model, nameof(model.PlacesPaid), OnPlacesPaidChanged, weak: false);
            Bind(model, nameof(model.CustomPlacesPaid), OnPlacesPaidChanged, weak: false);
            Bind(model, nameof(model.AutoPrizeCountEnabled), UpdateColors, weak: false);
            Bind(model, nameof(model.AutoPrizeCountActive), UpdateColors, weak: false);
            Bind(_blindsModel, nameof(_blindsModel.UserSubscriptionLevel), OnPlacesPaidChanged, weak: false);

            // The highlighted row in the left table also drives which prize count the example list
            // shows.
            Bind(_moneyAndPrizesPageModel, nameof(_moneyAndPrizesPageModel.PrizeCountHighlighted), _minimumPrizeListView, nameof(_minimumPrizeListView.ShowPrizeCount));
            Bind(_moneyAndPrizesPageModel, nameof(_moneyAndPrizesPageModel.PrizeCountHighlighted), UpdateTablesDelayed, weak: false);

            // Several changes in quick succession start the same task, so a burst of model updates
            // gives a single table rebuild 100 ms later.
            _delayedUpdateTables = new XDelayedTask(UpdateTables, 100, true);

            OnPlacesPaidChanged();
            UpdateColors();
        }

        /// <summary>
        /// Keeps the highlighted prize count inside the table rows before refreshing.
        /// </summary>
        private void OnPlacesPaidChanged() {
            int maxPrizeCount = XPlacesPaidArrays.ABSOLUTE_MAX_PRIZES;

            if (_moneyAndPrizesPageModel.PrizeCountHighlighted > maxPrizeCount)
                _moneyAndPrizesPageModel.PrizeCountHighlighted = maxPrizeCount;

            UpdateResetCustomButton();
            UpdateTablesDelayed();
        }

        private void UpdateTablesDelayed() {
            // Set here as well, not only in UpdateTables, so that between scheduling and running,
            // value changes from the numeric control are ignored.
            _loading = true;
            _delayedUpdateTables.Start();
        }

        private void UpdateTables() {
            _loading = true;

            var payoutCalculator = _blindsModel.PayoutCalculatorModel;

            int[] placesPaidArray = XPlacesPaidArrays.GetPlacesPaidArray(payoutCalculator.PlacesPaid, payoutCalculator);

            int prizeCount = _moneyAndPrizesPageModel.PrizeCountHighlighted;
            int highlightedEntriesStart = -1;

            SuspendLayout();

            // Entry i of placesPaidArray is the entry count at which i+1 prizes start to be paid.
            // Each row shows the range up to one less than the next threshold; the last row is
            // open-ended. For example, thresholds {1, 10, 20} give rows "2 - 9", "10 - 19" and
            // "20+".
            for (int prize = 0; prize < placesPaidArray.Length; prize++) {
                
                int prizeCountHere = prize + 1;
                int tableRow = prize + 1;

                bool selected = prizeCountHere == prizeCount;

                var leftCell = _placesPaidTable.GetCellView(tableRow, 0);
                var rightCell = _placesPaidTable.GetCellView(tableRow, 1);

                Color backColor = selected ? Color.LightSteelBlue : Theme.ControlsBackColor;
                leftCell.BackColor = rightCell.BackColor = backColor;

                // At least two entries are shown, even if the first threshold is lower.
                int placeFirst = System.Math.Max(2, placesPaidArray[prize]);

                int placeLast = placeFirst;

                if (selected)
                    highlightedEntriesStart = placeFirst;

                if (prize < placesPaidArray.Length - 1) {
                    placeLast = placesPaidArray[prize + 1] - 1;
                    leftCell.Text = $"{placeFirst} - {placeLast}";
                } else {
                    leftCell.Text = $"{placeFirst}+";
                }

                rightCell.Text = prizeCountHere.ToString();
            }

            // The editor only appears for Custom, and only when the highlighted count matched a
            // row. When it is 1 there is no threshold to edit, so only the label is shown.
            if (payoutCalculator.PlacesPaid == XPlacesPaid.Custom && XLog.Assert(highlightedEntriesStart != -1, "highlightedEntriesStart")) {
                if(prizeCount == 1) {
                    _txtCustomPlacesLabel.Text = "Pay 1 prize";
                    _numericCustomPlacesPaid.Visible = false;
                } else {
                    _txtCustomPlacesLabel.Text = $"Pay {prizeCount} prizes when\nEntries reach:";
                    _numericCustomPlacesPaid.Visible = true;
                }

                // The limits are set before Value, so the new value is not clamped to the previous
                // prize's range.
                UpdateCustomNumericMinMax();
                _numericCustomPlacesPaid.Value = highlightedEntriesStart;
                _numericCustomPlacesPaid.ValueBackColor = BackColor;
                _layoutCustomPlacesPaid.Visible = true;
            } else {
                _layoutCustomPlacesPaid.Visible = false;
            }

            _btnResetCustom.Visible = payoutCalculator.PlacesPaid != XPlacesPaid.Custom;

            ResumeLayout();
            _loading = false;
        }

        private void UpdateResetCustomButton() {
            var payoutCalculator = _blindsModel.PayoutCalculatorModel;

            if (payoutCalculator.PlacesPaid != XPlacesPaid.Custom) {
                string pct = XPlacesPaidArrays.GetPctString(payoutCalculator.PlacesPaid);
                _btnResetCustom.Text = $"Copy {pct} list to Custom";
            }
        }

        /// <summary>
        /// async void, so exceptions after the await are not seen by any caller. If called off the
        /// UI thread, the call is posted to the UI thread and this call returns.
        /// </summary>
        private async void DoResetCustom() {
            if (XObject.PostIfNotOnUIThread(DoResetCustom))
                return;

            var payoutCalculator = _blindsModel.PayoutCalculatorModel;

            var placesPaid = payoutCalculator.PlacesPaid;

            if (!XLog.Assert(placesPaid != XPlacesPaid.Custom))
                return;

            var result = await XMessageBox.ShowMessageAsync(
                $"Copy Top {XPlacesPaidArrays.GetPctString(placesPaid)} Places Paid to the Custom list?",
                "Reset Custom Places Paid?",
                XMessageBoxButtons.OKCancel
            );

            if (result) {
                SuspendLayout();

                // A new list is assigned instead of editing the existing one, so the
                // CustomPlacesPaid change notification fires. It is set before PlacesPaid so the
                // switch to Custom already finds the copied list.
                _blindsModel.PayoutCalculatorModel.CustomPlacesPaid = new List<int>(XPlacesPaidArrays.GetPlacesPaidArray(placesPaid));
                _blindsModel.PayoutCalculatorModel.PlacesPaid = XPlacesPaid.Custom;
                
                ResumeLayout();
            }            
        }

        /// <summary>
        /// A value outside the neighbouring thresholds is not saved. It is only tinted pink, which
        /// keeps the custom array in ascending order.
        /// </summary>
        private void _numericCustomPlacesPaid_ValueChanged(object sender, System.EventArgs e) {
            if (_loading)
                return;

            var model = _blindsModel.PayoutCalculatorModel;

            var placesPaidArray = XPlacesPaidArrays.GetPlacesPaidArray(model.PlacesPaid, model);
            int prizeCount = _moneyAndPrizesPageModel.PrizeCountHighlighted;
            int prizeFirstIndex = prizeCount - 1;

            int newValue = _numericCustomPlacesPaid.Value;

            // Prize count 1 has no editable threshold, and its index would read
            // placesPaidArray[-1].
            if (!XLog.Assert(prizeFirstIndex >= 1, "prizeIndex >= 1"))
                return;

            if(!XLog.Assert(prizeFirstIndex < placesPaidArray.Length, "prizeIndex < placesPaidArray.Length"))
                return;

            int minValue = placesPaidArray[prizeFirstIndex - 1] + 1;
            int maxValue = (prizeFirstIndex == placesPaidArray.Length-1) ? XPlacesPaidArrays.ABSOLUTE_MAX_ENTRIES : placesPaidArray[prizeFirstIndex + 1] - 1;

            if (newValue < minValue || newValue > maxValue) {
                _numericCustomPlacesPaid.ValueBackColor = Color.LightPink;
            } else {
                _numericCustomPlacesPaid.ValueBackColor = BackColor;
                XPlacesPaidArrays.UpdateCustomPlacesPaid(prizeCount, newValue, model);
                UpdateTablesDelayed();
            }

            UpdateCustomNumericMinMax();
        }

        private void UpdateCustomNumericMinMax() {
            var model = _blindsModel.PayoutCalculatorModel;

            var placesPaidArray = XPlacesPaidArrays.GetPlacesPaidArray(model.PlacesPaid, model);
            int prizeIndex = _moneyAndPrizesPageModel.PrizeCountHighlighted - 1;

            // The first prize has no earlier threshold and falls back to HARD_MIN_ENTRIES. The
            // last prize has no later one and uses ABSOLUTE_MAX_ENTRIES.
            int minValue = (prizeIndex == 0) ? XPlacesPaidArrays.HARD_MIN_ENTRIES : placesPaidArray[prizeIndex - 1] + 1;
            int maxValue = (prizeIndex == placesPaidArray.Length - 1) ? XPlacesPaidArrays.ABSOLUTE_MAX_ENTRIES : placesPaidArray[prizeIndex + 1] - 1;

            _numericCustomPlacesPaid.MinValue = minValue;
            _numericCustomPlacesPaid.MaxValue = maxValue;
        }

        private void UpdateColors() {
            var payoutCalculator = _blindsModel.PayoutCalculatorModel;

            var color = payoutCalculator.AutoPrizeCountActive ? Color.Black : Color.Gray;

            SetPropertyAllViews(nameof(BorderColor), color);
            SetPropertyAllViews(nameof(ForeColor), color);

            _chkAutoPrizeCountSelected.ForeColor = payoutCalculator.AutoPrizeCountEnabled ? Color.Black : Color.Gray;
        }

        /// <summary>
        /// prizeCount 0 marks a header cell, which gets no click handler. Other cells highlight
        /// their row's prize count when clicked.
        /// </summary>
        private XTextView PlacesPaidTextView(int prizeCount, string headerText = null) {
            var textView = new XTextView();

            if (headerText != null) {
                textView.Text = headerText;
                textView.BoldFont = true;
            }

            if (prizeCount > 0) {
                textView.Click += (s, e) => {
                    _moneyAndPrizesPageModel.PrizeCountHighlighted = prizeCount;
                };
            }

            textView.Padding = new XThickness(12, 0);
            textView.Borders = new XThickness(0, 0, 1, 1);
            textView.TextAlign = XContentAlignment.MiddleCenter;
            textView.WordWrap = false;

            return textView;
        }

    }
}
