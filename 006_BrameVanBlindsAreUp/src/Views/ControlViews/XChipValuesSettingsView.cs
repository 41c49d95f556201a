/*
 * Builds a chip settings screen with the chip list on the left and, on the right, controls for the
 * selected chip's colour, value and visibility, plus a button that restores the default chip set.
 * Control events write straight into the selected XChip, while list selection and the chip list's
 * ChipChanged event both lead to ShowSelectedChip, which fills the controls from that chip. The
 * shared _loading flag is set while controls are being filled or while a click handler writes
 * colours, so change handlers do not write back into the chip and ShowSelectedChip returns early.
 * The Add and Delete buttons insert or remove chips in the model and then move the selection.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Chips;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.ControlViews
{
    /// <summary>
    /// Provides access to chip values settings.
    /// </summary>
    public partial class XChipValuesSettingsView : XControlBaseView
    {
        //********** Public Constructors **********

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="controlsViewModel">Controls view model.</param>
        public XChipValuesSettingsView(XControlsViewModel controlsViewModel) : base("ChipValuesSettingsView", controlsViewModel)
        {
            // Keeps the right-hand controls in step when the model changes a chip that is selected
            // in this view.
            BlindsModel.ChipList.ChipChanged += ChipList_ChipChanged;

            // Layout stays suspended while the view tree is assembled and is resumed at the end of
            // the constructor.
            SuspendLayout();
            Title = "Chip " + XLang.COLOR + "-Values";

            _listView = new XChipListView("ChipListView");
            _listView.ItemSelected += ListView_ItemSelected;
            _listView.Borders = new XThickness(0, 0, 1, 0);
            _listView.BorderColor = Theme.MainBorderColor;
            _listView.PaddingAll = 0;
            // The selection step at the end of the constructor depends on the list view's children
            // once this list is assigned.
            _listView.ChipList = BlindsModel.ChipList;

            XLinearLayoutView listViewLayout = new XLinearLayoutView("SettingsLayout");
            listViewLayout.VerticalScrolling = true;

            _chkShowChip = Theme.Checkbox("Display this chip", true, -1);
            _chkShowChip.CheckedChanged += _chkShowChip_CheckedChanged;

            _chipImage = new XChipImage();
            _chipImage.Padding = new XThickness(Theme.LeftIndent + 6, 12, 0, 6);
            // The preview chip is three font heights across, so it scales with the font.
            _chipImage.ChipSize = Font.Height * 3;

            XTableLayoutView chipImageLayout = new XTableLayoutView();
            chipImageLayout.SetCellView(0, 0, _chipImage);
            chipImageLayout.SetCellView(0, 1, _chkShowChip);
            chipImageLayout.SetColumnWidth(0, -1);
            chipImageLayout.SetColumnWidth(1, -2);
            chipImageLayout.SetCellAlignment(0, 0, XTableCellAlignment.RightVCenter);
            chipImageLayout.SetCellAlignment(0, 1, XTableCellAlignment.LeftVCenter);

            listViewLayout.Add(chipImageLayout);
            listViewLayout.Add(Theme.HeadingDivider(XLang.COLOR));

            _colorTable = ColorTable();
            _colorTable.Click += _colorTable_Click;
            listViewLayout.Add(_colorTable);

            // Blue is only a starting colour, because HighlightTableColor overwrites both squares
            // whenever the selected chip matches no preset. The out parameters keep references to
            // the two squares so that later code can read and set their BackColor.
            _customChipColorTable = CustomColorTable(Color.Blue, out _customChipMainColorSquare, out _customChipStripeColorSquare);
            _customChipColorTable.Click += _customChipColorTable_Click;
            listViewLayout.Add(_customChipColorTable);

            // The control is seeded with XChip.StandardChipValues and 25, and its maximum of
            // 1,000,000 still fits the int cast made in _numChipValue_ValueChanged.
            _numChipValue = Theme.NumericUpDown(XChip.StandardChipValues, 25L);
            _numChipValue.Padding = new XThickness(Theme.LeftIndent, 0, Theme.LeftIndent / 2, 3);
            _numChipValue.MaxValue = 1000000;
            _numChipValue.ValueChanged += _numChipValue_ValueChanged;
            listViewLayout.Add(Theme.HeadingDivider("Value"));
            listViewLayout.Add(_numChipValue);

            XView resetHeading = Theme.HeadingDarkDivider("Reset");
            _resetButton = new XCustomButton("Load Default Chip Set");
            _resetButton.Margins = new XThickness(Theme.LeftIndent / 2);
            _resetButton.Click += _resetButton_Click;
            XLinearLayoutView resetLayout = new XLinearLayoutView();
            resetLayout.WidthFillParent = true;
            resetLayout.ContentAlignment = XContentAlignment.CenterHorizontally;
            resetLayout.Add(_resetButton);

            listViewLayout.Add(resetHeading);
            listViewLayout.Add(resetLayout);

            listViewLayout.Add(Theme.ScreenEndSpace());

            XTableLayoutView mainLayout = new XTableLayoutView("MainLayout");
            mainLayout.DefaultCellAlignment = XTableCellAlignment.CenterVertically;
            mainLayout.SetCellView(0, 0, _listView);
            mainLayout.SetCellView(0, 1, listViewLayout);
            mainLayout.SetColumnWidth(0, 1);
            mainLayout.SetColumnWidth(1, 2);
            ContentView = mainLayout;

            if (_listView.ChildViews.Count > 0)
            {
                // This will call ShowSelectedChip
                _listView.SelectItem(_listView.ChildViews[0]);
            }
            else
            {
                // With no chips, SelectedChip is null, so this disables the value box, hides the
                // checkbox and disables Delete. _btnDelete already exists here because the base
                // constructor calls InitButtonBar.
                ShowSelectedChip();
            }
            ResumeLayout();
        }

        //********** Public Methods **********

        /// <summary>
        /// Focuses the view, selecting the first chip if none is selected, and shows the selected chip.
        /// </summary>
        public override void Focus()
        {
            base.Focus();
            // Selecting the first chip raises ItemSelected, which refreshes the controls, so the
            // return avoids a second refresh.
            if (_listView.SelectedChip == null && _listView.ChildViews.Count > 0)
            {
                _listView.SelectItem(_listView.ChildViews[0]);
                return;
            }
            ShowSelectedChip();
        }

        //********** Private Event Handlers **********

        private void ChipList_ChipChanged(object sender, XChipEventArgs e)
        {
            // Chips are compared by reference, so changes to chips that are not selected cause no
            // refresh.
            if (e.Chip == _listView.SelectedChip)
                ShowSelectedChip();
        }

        //********** Protected/Internal Overrides **********

        protected override void InitButtonBar()
        {
            // The base constructor calls this, so it runs before this class's constructor body and
            // creates _btnAdd and _btnDelete before that body uses them.
            ButtonBar.Clear();
            _btnAdd = ButtonBar.AddSmallButton("Add Chip");
            _btnDelete = ButtonBar.AddSmallButton("Delete Chip");
            ButtonBar.AddEmptyButtonSpace();
            AddOkButton();
        }

        private void ListView_ItemSelected(object sender, XViewUIEventArgs e)
        {
            ShowSelectedChip();
        }

        private void _numChipValue_ValueChanged(object sender, EventArgs e)
        {
            // ShowSelectedChip sets Value while _loading is true, and this guard keeps that load
            // from being written back into the chip.
            if (_loading)
                return;
            XChip chip = _listView.SelectedChip;
            if (!XLog.AssertNotNull(chip, nameof(chip)))
                return;
            chip.ChipValue = (int)_numChipValue.Value;
        }

        private void _chkShowChip_CheckedChanged(object sender, EventArgs e)
        {
            if (_loading)
                return;
            XChip chip = _listView.SelectedChip;
            if (!XLog.AssertNotNull(chip, nameof(chip)))
                return;
            chip.ShowChip = _chkShowChip.Checked;
        }

        protected override void OnButtonBarClicked(XView btn)
        {
            // Any exception from the model is logged, and the base handler still runs afterwards.
            try
            {
                if (btn == _btnAdd)
                {
                    XChip newChip;
                    int pos = _listView.SelectedItemIndex;
                    // With nothing selected, a white chip of value 1 is created, and the increment
                    // below turns -1 into 0, so it is inserted first.
                    if (pos == -1)
                    {
                        newChip = new XChip();
                        newChip.ChipColor = Color.White;
                        newChip.ChipValue = 1;
                        newChip.ShowChip = true;
                    }
                    else
                    {
                        // Otherwise the new chip is built from the selected one and goes just
                        // after it. For example, with index 2 selected, it is inserted at 3 and
                        // then selected.
                        newChip = new XChip(_listView.SelectedChip);
                    }
                    pos++;
                    BlindsModel.ChipList.Insert(pos, newChip);
                    _listView.SelectedChip = newChip;
                }
                else if (btn == _btnDelete)
                {
                    int pos = _listView.SelectedItemIndex;
                    if (pos == -1)
                        return;
                    BlindsModel.ChipList.RemoveAt(pos);
                    // Deleting the last item steps the selection back by one. For example, with
                    // three chips and index 2 deleted, the count is 2 and index 1 is selected.
                    // Deleting the only chip leaves pos at -1.
                    if (pos >= BlindsModel.ChipList.Count)
                        pos--;
                    _listView.SelectedItemIndex = pos;
                }
            }
            catch (Exception exc)
            {
                XLog.InternalError(exc);
            }
            base.OnButtonBarClicked(btn);
        }

        /// <summary>
        /// Displays the currently-selected chip.
        /// </summary>
        private void ShowSelectedChip()
        {
            // Re-entrancy guard: the chip setters and control assignments below can raise events
            // that lead back here.
            if (_loading)
                return;
            // Calls that arrive off the UI thread are re-posted to it, because the method touches
            // views.
            if (!XObject.OnUIThread)
            {
                XObject.PostToUIThread(ShowSelectedChip);
                return;
            }
            _loading = true;

            XChip chip = _listView.SelectedChip;
            if (chip == null)
            {
                _numChipValue.Enabled = false;
                _chipImage.Chip = null;
                _chkShowChip.Enabled = false;
                _chkShowChip.Visible = false;
                _btnDelete.Enabled = false;
            }
            else
            {
                HighlightTableColor(chip.ChipColor, chip.ChipStripeColor);
                _numChipValue.Value = chip.ChipValue;
                _numChipValue.Enabled = true;
                _chipImage.Chip = chip;
                _chkShowChip.Enabled = true;
                _chkShowChip.Visible = true;
                _chkShowChip.Checked = chip.ShowChip;
                _btnDelete.Enabled = true;
            }

            _loading = false;
        }

        /// <summary>
        /// Lays out XChipList.Colors six to a row. For example, index 7 goes to row 1, column 1.
        /// Each cell's BackColor is the colour, which the click handler and HighlightTableColor
        /// read back.
        /// </summary>
        private XTableLayoutView ColorTable()
        {
            XTableLayoutView tableLayout = new XTableLayoutView();
            tableLayout.WidthFillParent = true;
            tableLayout.Padding = new XThickness(Theme.LeftIndent, 6, Theme.LeftIndent / 2, 6);
            Color[] colArray = XChipList.Colors;
            for (int index = 0; index < colArray.Length; index++)
            {
                int row = index / 6;
                int col = index % 6;
                tableLayout.SetCellView(row, col, ColorSquare(colArray[index]));
            }
            tableLayout.SetAllColumnWidths(1);
            return tableLayout;
        }

        /// <summary>
        /// The counter is passed as the column argument, so the Edit button, label, main square and
        /// stripe square sit side by side in row 0.
        /// </summary>
        private XTableLayoutView CustomColorTable(Color selectedColor, out XView customMainColorSquare, out XView customStripeColorSquare)
        {
            XTableLayoutView tableLayout = new XTableLayoutView();
            tableLayout.Margins = new XThickness(Theme.LeftIndent, 0, 0, 0);
            tableLayout.Padding = new XThickness(0, 3, 0, 6);
            int row = 0;
            tableLayout.SetCellView(0, row++, new XCustomButton("Edit", " Edit "));
            XTextView labelView = new XTextView("   Custom:");
            labelView.HeightFillParent = true;
            labelView.TextAlign = XContentAlignment.LeftVCenter;
            tableLayout.SetCellView(0, row++, labelView);
            customMainColorSquare = ColorSquare(selectedColor, Font.Height);
            tableLayout.SetCellView(0, row++, customMainColorSquare);
            // The stripe square starts at the default stripe for the starting main colour.
            customStripeColorSquare = ColorSquare(XChip.DefaultStripeColor(selectedColor), Font.Height);
            tableLayout.SetCellView(0, row++, customStripeColorSquare);
            return tableLayout;
        }

        /// <summary>
        /// The square is a one-space text view coloured by its background. Margin 4 plus border 1
        /// equals margin 0 plus border 5, so selecting a square thickens its border without
        /// changing its outer size.
        /// </summary>
        private XView ColorSquare(Color c, int minWidth = 0)
        {
            XTextView label = new XTextView();
            label.Name = "ColorSquare";
            label.Text = " ";
            label.FillParent = true;
            label.BackColor = c;
            label.BorderColor = Color.DarkGray;
            label.MinimumContentWidth = minWidth;
            label.MarginsAll = 4;
            label.BordersAll = 1;
            return label;
        }

        private void HighlightTableColor(Color mainColor, Color stripeColor)
        {
            if (!XLog.AssertOnUIThread())
                return;
            // Colours are compared through ToArgb so that named and ARGB colours with the same
            // value match. A preset square can count as selected only when the stripe is the
            // default for that main colour. For example, a preset red with a custom stripe
            // highlights no preset and falls through to the custom squares.
            bool useDefaultStripeColor = (stripeColor.ToArgb() == XChip.DefaultStripeColor(mainColor).ToArgb());
            _colorTable.SuspendLayout();
            bool noRectangleIsSelected = true;
            foreach (XView row in _colorTable.ChildViews)
            {
                if (row.BackColor.ToArgb() == mainColor.ToArgb() && useDefaultStripeColor)
                {
                    noRectangleIsSelected = false;
                    SetColorSquareSelected(row, true);
                }
                else
                {
                    SetColorSquareSelected(row, false);
                }
            }
            // When no preset matches, the custom squares take on the chip's current colours so
            // that they show what is in use.
            if (noRectangleIsSelected)
            {
                _customChipMainColorSquare.BackColor = mainColor;
                _customChipStripeColorSquare.BackColor = stripeColor;
            }
            SetColorSquaresSelected(_customChipMainColorSquare, _customChipStripeColorSquare, noRectangleIsSelected);
            _colorTable.ResumeLayout();
        }

        private void SetColorSquareSelected(XView view, bool selected)
        {
            if (selected)
            {
                view.MarginsAll = 0;
                view.BordersAll = 5;
            }
            else
            {
                view.MarginsAll = 4;
                view.BordersAll = 1;
            }
        }

        /// <summary>
        /// The two squares are drawn as one highlighted block: their inner edges have no margin or
        /// border, while the outer edges use the same 4+1 or 0+5 sums as single squares.
        /// </summary>
        private void SetColorSquaresSelected(XView view1, XView view2, bool selected)
        {
            if (selected)
            {
                view1.MarginsAll = 0;
                view2.MarginsAll = 0;
                view1.Borders = new XThickness(5, 5, 0, 5);
                view2.Borders = new XThickness(0, 5, 5, 5);
            }
            else
            {
                view1.Margins = new XThickness(4, 4, 0, 4);
                view2.Margins = new XThickness(0, 4, 4, 4);
                view1.Borders = new XThickness(1, 1, 0, 1);
                view2.Borders = new XThickness(0, 1, 1, 1);
            }
        }

        protected override void RequiresLayoutParents(XView requestFromChild = null)
        {
            base.RequiresLayoutParents(requestFromChild);        
        }

        void _colorTable_Click(object sender, XViewUIEventArgs e)
        {
            // Only the colour squares are XTextViews, so clicks on the table's padding are
            // ignored.
            if (!(e.OriginatingView is XTextView))
                return;
            Color newColor = e.OriginatingView.BackColor;
            XChip chip = _listView.SelectedChip;
            if (chip != null)
            {
                // Picking a preset resets the stripe to its default so that the preset shows as
                // selected. _loading makes any ShowSelectedChip triggered by the setters return
                // early, and the highlight is redrawn directly.
                _loading = true;
                chip.ChipColor = newColor;
                chip.ChipStripeColor = chip.DefaultStripeColor();
                HighlightTableColor(chip.ChipColor, chip.ChipStripeColor);
                _loading = false;
            }
        }

        private void _customChipColorTable_Click(object sender, XViewUIEventArgs e)
        {
            XChip chip = _listView.SelectedChip;
            if (!XLog.AssertNotNull(chip, "SelectedChip"))
                return;

            _loading = true;

            // Edit stores the chip and a chip built from it, as a record of the original colours,
            // in the view model and then switches to the chip colours screen.
            if (e.OriginatingView is XCustomButton)
            {
                ControlsViewModel.EditChip = chip;
                ControlsViewModel.EditChipOriginalColors = new XChip(chip);
                ControlsViewModel.CurrentControlsView = XControlsViewType.ChipColours;
            }
            else if (e.OriginatingView == _customChipMainColorSquare || e.OriginatingView == _customChipStripeColorSquare)
            {
                chip.ChipColor = _customChipMainColorSquare.BackColor;
                chip.ChipStripeColor = _customChipStripeColorSquare.BackColor;
            }
            HighlightTableColor(chip.ChipColor, chip.ChipStripeColor);
            _loading = false;
        }

        private void _resetButton_Click(object sender, XViewUIEventArgs e)
        {
            // The chip set is replaced only if the user confirms with OK.
            XMessageBox messageBox = new XMessageBox();
            messageBox.Buttons = XMessageBoxButtons.OkCancel;
            messageBox.OkClicked += MsgBox_OkClicked;
            messageBox.Show("Replace all chips with the default start-up set?", "Load Default Chip Set");
        }

        private void MsgBox_OkClicked(object sender, EventArgs e)
        {
            BlindsModel.ChipList.ResetToDefaultChipList();
            // After the reset, the first chip is selected so that the controls show a real chip.
            _listView.SelectedItemIndex = 0;
        }
    }
}
