/*
 * Builds the setup panel that decides how many prizes are paid as entries grow. It has a checkbox
 * for automatic prize count, radio buttons that pick a preset percentage or a custom list, a
 * ten-row table of entry ranges for each prize count, and an editor for one custom threshold.
 * Changes to the places-paid choice, the custom list, the subscription level or the highlighted
 * prize count lead to OnPlacesPaidChanged or UpdateTablesDelayed, which redraw the table through a
 * delayed task. The shared _loading flag keeps values written by code from being taken as user
 * edits in the numeric editor.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Prizes;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Prizes
{
    public partial class AutoPrizeCountView : XLinearLayoutView
    {
        public AutoPrizeCountView(XPagesViewModel controlsViewModel, MoneyAndPrizesViewModel moneyAndPrizesViewModel)
        {
            // Makes one table cell. Header cells get bold text; a cell with a positive prize count
            // becomes clickable, and the click sets that count as the highlighted one on the
            // shared view model, which redraws the table and the minimum prize list.
            XTextView NewTextView(int prizeCount, string headerText)
            {
                var tv = new XTextView();
                if (headerText != null)
                {
                    tv.Text = headerText;
                    tv.BoldFont = true;
                }

                if (prizeCount > 0)
                    tv.Click += (s, e) => _moneyAndPrizesViewModel.PrizeCountHighlighted = prizeCount;
                tv.Padding = new XThickness(12, 0);
                tv.Borders = new XThickness(0, 0, 1, 1);
                tv.TextAlign = XContentAlignment.MiddleCenter;
                tv.WordWrap = false;
                return tv;
            }


            // Stays true until the first delayed UpdateTables finishes, so value changes made to
            // the numeric editor during construction are ignored by its handler.
            _loading = true;

            _blindsModel = controlsViewModel.BlindsModel;
            _moneyAndPrizesViewModel = moneyAndPrizesViewModel;

            var payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;

            _chkAutoPrizeCountSelected = Theme2.CheckboxHeading("Automatically select number of prizes");
            _chkAutoPrizeCountSelected.BindToSource("Checked", payoutCalculatorModel, "AutoPrizeCountSelected");
            _chkAutoPrizeCountSelected.BindToSource("Enabled", controlsViewModel, "UserHasFeatureAutoPrizeCalc");
            Add(_chkAutoPrizeCountSelected);

            Add(Theme2.Text("Top places paid:"));

            _btnResetCustom = new XCustomButton("", DoResetCustom) { GoneWhenNotVisible = false };
            _btnResetCustom.Margins = new XThickness(9, 6, 0, 0);
            _btnResetCustom.Padding = new XThickness(12, 2);
            _btnResetCustom.FontSize *= 0.9f;
            _btnResetCustom.BindToSource("Enabled", payoutCalculatorModel, "AutoPrizeCountActive");

            var layoutRbtnPlacesPaid = new XLinearLayoutView(XOrientation.Horizontal);
            layoutRbtnPlacesPaid.Margins = layoutRbtnPlacesPaid.Margins.WithBottomSetTo(6);
            layoutRbtnPlacesPaid.BindToSource("Enabled", payoutCalculatorModel, "AutoPrizeCountActive");
            layoutRbtnPlacesPaid.Add(Theme2.RadioButton("10%"));
            layoutRbtnPlacesPaid.Add(Theme2.RadioButton("15%"));
            layoutRbtnPlacesPaid.Add(Theme2.RadioButton("20%"));
            layoutRbtnPlacesPaid.Add(Theme2.RadioButton("25%"));
            layoutRbtnPlacesPaid.Add(Theme2.RadioButton("Custom"));
            layoutRbtnPlacesPaid.Add(_btnResetCustom);
            Add(layoutRbtnPlacesPaid);

            // The group maps the checked button's index to an XPlacesPaid value through an
            // enum-int converter, so the order in which the radio buttons are added is tied to
            // that enum's values.
            var rbtnGroupPlacesPaid = new XRadioButtonGroup(new XEnumIntConverter(typeof(XPlacesPaid)));
            rbtnGroupPlacesPaid.AddRadioButtonsFrom(layoutRbtnPlacesPaid);
            rbtnGroupPlacesPaid.BindToSource("CheckedIndexEnum", payoutCalculatorModel, "PlacesPaid");

            _placesPaidTable = new XTableLayoutView
            {
                WidthFillParent = true,
                Margins = new XThickness(9, 3, 0, 9),
                Borders = new XThickness(1, 1, 0, 0)
            };

            // Row 0 holds the headers, and rows 1 to 10 stand for prize counts 1 to 10, which is
            // why OnPlacesPaidChanged caps the highlighted count at 10.
            _placesPaidTable.SetCellView(0, 0, NewTextView(0, "Entries"));
            _placesPaidTable.SetCellView(0, 1, NewTextView(0, "Number\nof prizes"));
            for (var i = 1; i <= 10; i++)
            {
                _placesPaidTable.SetCellView(i, 0, NewTextView(i, null));
                _placesPaidTable.SetCellView(i, 1, NewTextView(i, null));
            }

            _txtCustomPlacesLabel = Theme2.Text(null);
            _txtCustomPlacesLabel.MarginsAll = 9;
            // The editor's range is set wide here; UpdateCustomNumericMinMax narrows it to the
            // highlighted row's bounds before each use.
            _numericCustomPlacesPaid = Theme2.NumericUpDownInt(1, App.GetMaxPlayers(AppSubscriptionLevel.Pro3));
            _numericCustomPlacesPaid.Margins = new XThickness(12, 0, 12, 6);
            _numericCustomPlacesPaid.ValueChanged += _numericCustomPlacesPaid_ValueChanged;

            _layoutCustomPlacesPaid = new XTableLayoutView
            {
                Margins = new XThickness(0, 0, 0, 9),
                BordersAll = 1
            };
            _layoutCustomPlacesPaid.Add(_txtCustomPlacesLabel);
            _layoutCustomPlacesPaid.Add(_numericCustomPlacesPaid);
            _numericCustomPlacesPaid.BindToSource("Enabled", payoutCalculatorModel, "AutoPrizeCountActive");

            _minimumPrizeListView = new MinimumPrizeListView(_blindsModel);
            _minimumPrizeListView.Margins = new XThickness(0, 0, 0, 0);

            var layoutRight = new XLinearLayoutView(XOrientation.Vertical);
            layoutRight.Margins = new XThickness(9, 3, 3, 9);
            layoutRight.Add(_layoutCustomPlacesPaid);
            layoutRight.Add(_minimumPrizeListView);

            var layoutParts = new XTableLayoutView();
            layoutParts.WidthFillParent = true;
            layoutParts.SetCellView(0, 0, _placesPaidTable);
            layoutParts.SetCellView(0, 1, layoutRight);
            layoutParts.SetColumnWidths(new float[] { -1, -2 }); // 1/3 for left, 2/3 for right
            layoutParts.SetCellAlignment(_placesPaidTable, XContentAlignment.TopCenter);
            layoutParts.SetCellAlignment(layoutRight, XContentAlignment.TopLeft);
            Add(layoutParts);

            // All these bindings run before _delayedUpdateTables exists, so their handlers must
            // not fire until a source changes later.
            Bind(payoutCalculatorModel, "PlacesPaid", OnPlacesPaidChanged, false);
            Bind(payoutCalculatorModel, "CustomPlacesPaid", OnPlacesPaidChanged, false);
            Bind(payoutCalculatorModel, "AutoPrizeCountEnabled", UpdateColors, false);
            Bind(payoutCalculatorModel, "AutoPrizeCountActive", UpdateColors, false);
            Bind(_blindsModel, "UserSubscriptionLevel", OnPlacesPaidChanged, false);
            Bind(_moneyAndPrizesViewModel, "PrizeCountHighlighted", _minimumPrizeListView, "ShowPrizeCount");
            Bind(_moneyAndPrizesViewModel, "PrizeCountHighlighted", UpdateTablesDelayed, false);

            _delayedUpdateTables = new XDelayedTask(UpdateTables, 100, true);

            // Must run after the delayed task is created, because it calls UpdateTablesDelayed.
            OnPlacesPaidChanged();
            UpdateColors();
        }

        /// <summary>
        /// Keeps the highlighted prize count within the table's ten rows, refreshes the reset
        /// button's text, then schedules a redraw.
        /// </summary>
        void OnPlacesPaidChanged()
        {
            var numPrizes = 10;
            if (_moneyAndPrizesViewModel.PrizeCountHighlighted > numPrizes)
                _moneyAndPrizesViewModel.PrizeCountHighlighted = numPrizes;

            UpdateResetCustomButton();
            UpdateTablesDelayed();
        }

        private void UpdateTablesDelayed()
        {
            // Set before the delay starts, so editor changes made while a redraw is pending are
            // ignored until UpdateTables clears the flag.
            _loading = true;
            _delayedUpdateTables.Start();
        }

        /// <summary>
        /// Redraws the entries table from the current places-paid thresholds. Element k is the
        /// entry count at which k+1 prizes start. Each row shows its range up to one below the next
        /// threshold, and the last row is open-ended. For example, [2, 6, 10] gives "2 - 5", "6 -
        /// 9" and "10+".
        /// </summary>
        void UpdateTables()
        {
            _loading = true;

            var payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;
            var placesPaidArray = XPlacesPaidArrays.GetPlacesPaidArray(payoutCalculatorModel.PlacesPaid, payoutCalculatorModel);
            if (placesPaidArray[0] == 2)
                placesPaidArray[0] = 2;
            var prizeCountHighlighted = _moneyAndPrizesViewModel.PrizeCountHighlighted;
            var highlightedEntriesStart = -1;

            SuspendLayout();

            for (var prizeIndex = 0; prizeIndex < placesPaidArray.Length; prizeIndex++)
            {
                var numPrizes = prizeIndex + 1;
                var i = prizeIndex + 1;
                var highlight = numPrizes == prizeCountHighlighted;

                var lblEntries = _placesPaidTable.GetCellView(i, 0);
                var lblNumPrize = _placesPaidTable.GetCellView(i, 1);

                lblEntries.BackColor = lblNumPrize.BackColor = highlight ? Color.LightSteelBlue : Theme.ControlsBackColor;
                // Ranges never start below 2 entries.
                var entriesStart = Math.Max(2, placesPaidArray[prizeIndex]);
                var entriesEnd = entriesStart;
                // The start of the highlighted row becomes the custom editor's value further down.
                if (highlight)
                    highlightedEntriesStart = entriesStart;

                if (prizeIndex < placesPaidArray.Length - 1)
                {
                    entriesEnd = placesPaidArray[prizeIndex + 1] - 1;
                    lblEntries.Text = $"{entriesStart} - {entriesEnd}";
                }
                else
                {
                    lblEntries.Text = $"{entriesStart}+";
                }

                lblNumPrize.Text = numPrizes.ToString();
            }

            // The custom editor is shown only for the Custom list, and only when the loop found
            // the highlighted row; otherwise the assert logs the problem and the editor stays
            // hidden.
            if (payoutCalculatorModel.PlacesPaid == XPlacesPaid.Custom && XLog.Assert(highlightedEntriesStart != -1, "highlightedEntriesStart"))
            {
                // The one-prize threshold is not editable here: the handler rejects index 0, so
                // only the label is shown.
                if (prizeCountHighlighted == 1)
                {
                    _txtCustomPlacesLabel.Text = $"Pay 1 prize";
                    _numericCustomPlacesPaid.Visible = false;
                }
                else
                {
                    _txtCustomPlacesLabel.Text = $"Pay {prizeCountHighlighted} prizes when\nEntries reach:";
                    _numericCustomPlacesPaid.Visible = true;
                }
                // Bounds are updated before the value is set, so the value is checked against the
                // highlighted row's range rather than a previously highlighted one; _loading is
                // still true, so the handler ignores this change.
                UpdateCustomNumericMinMax();
                _numericCustomPlacesPaid.Value = highlightedEntriesStart;
                _numericCustomPlacesPaid.ValueBackColor = BackColor;
                _layoutCustomPlacesPaid.Visible = true;
            }
            else
            {
                _layoutCustomPlacesPaid.Visible = false;
            }

            // Copying a preset into Custom only makes sense while a preset is selected.
            _btnResetCustom.Visible = payoutCalculatorModel.PlacesPaid != XPlacesPaid.Custom;

            ResumeLayout();
            _loading = false;
        }

        /// <summary>
        /// When Custom is selected the text is left as it is, because UpdateTables hides the button
        /// then.
        /// </summary>
        void UpdateResetCustomButton()
        {
            var payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;
            if (payoutCalculatorModel.PlacesPaid != XPlacesPaid.Custom)
                _btnResetCustom.Text = "Copy " + XPlacesPaidArrays.GetPctString(payoutCalculatorModel.PlacesPaid) + " list to Custom";
        }

        /// <summary>
        /// After switching to the UI thread and getting user confirmation, copies the selected
        /// preset's thresholds into the custom list and selects Custom.
        /// </summary>
        async void DoResetCustom()
        {
            if (PostIfNotOnUIThread(DoResetCustom))
                return;

            var placesPaid = _blindsModel.PayoutCalculatorModel.PlacesPaid;
            if (!XLog.Assert(placesPaid != XPlacesPaid.Custom))
                return;

            var res = await XMessageBox.ShowMessageAsync("Copy Top " + XPlacesPaidArrays.GetPctString(placesPaid) + " Places Paid to the Custom list?",
                "Reset Custom Places Paid?", XMessageBoxButtons.OKCancel);

            if (res)
            {
                SuspendLayout();
                // The custom list is filled before PlacesPaid changes, so the handlers bound to
                // PlacesPaid already see the copied values.
                _blindsModel.PayoutCalculatorModel.CustomPlacesPaid = new List<int>(XPlacesPaidArrays.GetPlacesPaidArray(placesPaid, null));
                _blindsModel.PayoutCalculatorModel.PlacesPaid = XPlacesPaid.Custom;
                ResumeLayout();
            }
        }

        /// <summary>
        /// Applies a user edit to the highlighted prize count's threshold, only while it lies
        /// strictly between its neighbours. For example, with [2, 6, 10] and 2 prizes highlighted,
        /// 3 to 9 is accepted. A value like 12 turns the field pink and is not stored. For the last
        /// threshold the upper limit is 200.
        /// </summary>
        private void _numericCustomPlacesPaid_ValueChanged(object sender, EventArgs e)
        {
            if (_loading)
                return;

            var payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;
            var placesPaidArray = XPlacesPaidArrays.GetPlacesPaidArray(payoutCalculatorModel.PlacesPaid, payoutCalculatorModel);
            var prizeCountHighlighted = _moneyAndPrizesViewModel.PrizeCountHighlighted;
            var prizeIndex = prizeCountHighlighted - 1;
            var value = _numericCustomPlacesPaid.Value;

            if (!XLog.Assert(prizeIndex >= 1, "prizeIndex >= 1"))
                return;
            if (!XLog.Assert(prizeIndex < placesPaidArray.Length, "prizeIndex < placesPaidArray.Length"))
                return;

            var minAllowed = placesPaidArray[prizeIndex - 1] + 1;
            var maxAllowed = (prizeIndex == placesPaidArray.Length - 1) ? 200 : placesPaidArray[prizeIndex + 1] - 1;
            if (value < minAllowed || value > maxAllowed)
            {
                _numericCustomPlacesPaid.ValueBackColor = Color.LightPink;
            }
            else
            {
                _numericCustomPlacesPaid.ValueBackColor = BackColor;
                XPlacesPaidArrays.UpdateCustomPlacesPaid(prizeCountHighlighted, value, payoutCalculatorModel);
                UpdateTablesDelayed();
            }

            // Runs whether or not the value was accepted, so the bounds always follow the current
            // thresholds.
            UpdateCustomNumericMinMax();
        }

        /// <summary>
        /// Bounds match the handler's checks, except that the first threshold has a fixed minimum
        /// of 2 instead of a previous threshold.
        /// </summary>
        void UpdateCustomNumericMinMax()
        {
            var payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;
            var placesPaidArray = XPlacesPaidArrays.GetPlacesPaidArray(payoutCalculatorModel.PlacesPaid, payoutCalculatorModel);
            var prizeIndex = _moneyAndPrizesViewModel.PrizeCountHighlighted - 1;

            var minAllowed = (prizeIndex == 0) ? 2 : placesPaidArray[prizeIndex - 1] + 1;
            var maxAllowed = (prizeIndex == placesPaidArray.Length - 1) ? 200 : placesPaidArray[prizeIndex + 1] - 1;
            _numericCustomPlacesPaid.MinValue = minAllowed;
            _numericCustomPlacesPaid.MaxValue = maxAllowed;
        }

        /// <summary>
        /// Greys out the whole panel's borders and text when automatic prize count is not active.
        /// </summary>
        private void UpdateColors()
        {
            var payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;
            var colorActive = payoutCalculatorModel.AutoPrizeCountActive ? Color.Black : Color.Gray;
            SetPropertyAllViews("BorderColor", colorActive);
            SetPropertyAllViews("ForeColor", colorActive);
            // Comes after the blanket calls so the checkbox's color follows AutoPrizeCountEnabled
            // instead of AutoPrizeCountActive.
            _chkAutoPrizeCountSelected.ForeColor = payoutCalculatorModel.AutoPrizeCountEnabled ? Color.Black : Color.Gray;
        }
    }
}
