/*
 * Edits the blinds model's chip list in two columns: the list on the left, and on the right a chip
 * preview, a display checkbox, a grid of stock colours, a custom colour pair, a value box and a
 * reset button. Selection changes and ChipChanged events for the selected chip run
 * ShowSelectedChip, which loads the controls with _loading set; the control handlers write to the
 * selected chip only while it is clear. Button bar buttons add and delete chips at the selection.
 * A grid click sets the main colour with its default stripe, and HighlightTableColor marks the
 * matching square or shows the pair in the custom squares.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Chips;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.SubPages
{
    /// <summary>
    /// Edits the chip set: the chip list on the left; colour, value and visibility of the selected
    /// chip on the right. A custom colour is edited on the Chip Colours page, which reads the chip
    /// from ControlsViewModel.EditChip.
    /// </summary>
    public class ChipSetEditorPage : XPageBaseView
    {
        readonly XChipListView _listView;
        readonly XCheckboxView _chkShowChip;
        readonly XChipImage _chipImage;
        readonly XTableLayoutView _colorTable;
        readonly XView _customChipMainColorSquare;
        readonly XView _customChipStripeColorSquare;
        readonly XNumericUpDown _numChipValue;

        /// <summary>
        /// Created in InitButtonBarButtons, so ShowSelectedChip checks _btnDelete for null.
        /// </summary>
        XView _btnAdd;
        XView _btnDelete;

        /// <summary>
        /// Set while the controls are loaded from the selected chip, so their change events are
        /// not written back to it.
        /// </summary>
        bool _loading;

        public ChipSetEditorPage(XPageViewType pageType, XPagesViewModel pagesViewModel) : base(pageType, pagesViewModel)
        {
            Title = "Chip Set";

            // Chip changes from any source reach this page; only the selected chip is redrawn.
            BlindsModel.ChipList.ChipChanged += (s, e) =>
            {
                if (e.Chip == _listView.SelectedChip)
                    ShowSelectedChip();
            };

            _listView = new XChipListView("ChipListView");
            _listView.ItemSelected += (s, e) => ShowSelectedChip();
            _listView.Borders = new XThickness(0, 0, 1, 0);
            _listView.BorderColor = Theme.MainBorderColor;
            _listView.PaddingAll = 0;
            _listView.BlindSchedule = BlindsModel.BlindSchedule;

            var settingsLayout = new XLinearLayoutView("SettingsLayout");
            settingsLayout.VerticalScrolling = true;

            // A selected chip's ShowChip follows this box; loading the chip sets the box without
            // writing back.
            _chkShowChip = Theme.Checkbox("Display this chip", true, -1);
            _chkShowChip.CheckedChanged += (s, e) =>
            {
                if (_loading || _listView.SelectedChip == null) return;
                _listView.SelectedChip.ShowChip = _chkShowChip.Checked;
            };

            _chipImage = new XChipImage(BlindsModel.BlindSchedule);
            _chipImage.Padding = new XThickness(Theme.LeftIndent + 6, 12, 0, 6);
            _chipImage.ChipSize = Font.Height * 3;

            var chipImageLayout = new XTableLayoutView();
            chipImageLayout.SetCellView(0, 0, _chipImage);
            chipImageLayout.SetCellView(0, 1, _chkShowChip);
            chipImageLayout.SetColumnWidths(-1, -2);
            settingsLayout.Add(chipImageLayout);

            settingsLayout.Add(Theme2.HeadingDivider("Colour"));
            _colorTable = ColorTable();
            // The handler ignores clicks that do not come from a colour square.
            _colorTable.Click += _colorTable_Click;
            settingsLayout.Add(_colorTable);

            var customColorTable = new XTableLayoutView();
            customColorTable.Margins = new XThickness(Theme.LeftIndent, 0, 0, 0);
            customColorTable.Padding = new XThickness(0, 3, 0, 6);
            customColorTable.SetCellView(0, 0, new XCustomButton(" Edit ", OnEditCustomColorClicked));
            customColorTable.SetCellView(0, 1, new XTextView("   Custom:") { HeightFillParent = true, TextAlign = XContentAlignment.MiddleLeft });
            // Start out blue with its default stripe; HighlightTableColor puts the chip's own pair
            // here when the grid has no match.
            _customChipMainColorSquare = ColorSquare(Color.Blue, Font.Height);
            _customChipStripeColorSquare = ColorSquare(XChip.DefaultStripeColor(Color.Blue), Font.Height);
            customColorTable.SetCellView(0, 2, _customChipMainColorSquare);
            customColorTable.SetCellView(0, 3, _customChipStripeColorSquare);
            customColorTable.Click += (s, e) =>
            {
                // Clicking either custom square puts the custom colours back on the chip.
                var chip = _listView.SelectedChip;
                if (chip == null) return;
                // Clicks on the Edit button or the label of this row are ignored here.
                if (e.OriginatingView == _customChipMainColorSquare || e.OriginatingView == _customChipStripeColorSquare)
                {
                    chip.ChipColor = _customChipMainColorSquare.BackColor;
                    chip.ChipStripeColor = _customChipStripeColorSquare.BackColor;
                }
            };
            settingsLayout.Add(customColorTable);

            settingsLayout.Add(Theme2.HeadingDivider("Value"));
            // MaxValue caps chip values at 1,000,000, which fits the int cast in the handler.
            _numChipValue = Theme.NumericUpDown(XChip.StandardChipValues, 25L);
            _numChipValue.Padding = new XThickness(Theme.LeftIndent, 0, Theme.LeftIndent / 2, 3);
            _numChipValue.MaxValue = 1000000;
            _numChipValue.ValueChanged += (s, e) =>
            {
                if (_loading || _listView.SelectedChip == null) return;
                // Writing the value raises ChipChanged, which reloads the page under _loading.
                _listView.SelectedChip.ChipValue = (int)_numChipValue.Value;
            };
            settingsLayout.Add(_numChipValue);

            settingsLayout.Add(Theme2.HeadingDarkDivider("Reset"));
            var resetButton = new XCustomButton("Load Default Chip Set", OnResetClicked);
            resetButton.Margins = new XThickness(Theme.LeftIndent / 2);
            var resetLayout = new XLinearLayoutView();
            resetLayout.WidthFillParent = true;
            resetLayout.ContentAlignment = XContentAlignment.MiddleCenter;
            resetLayout.Add(resetButton);
            settingsLayout.Add(resetLayout);
            settingsLayout.Add(Theme.ScreenEndSpace());

            var mainLayout = new XTableLayoutView("MainLayout");
            mainLayout.SetCellView(0, 0, _listView);
            mainLayout.SetCellView(0, 1, settingsLayout);
            mainLayout.SetColumnWidths(1, 2);
            ContentView = mainLayout;
        }

        protected override void InitButtonBarButtons()
        {
            // The Delete button is kept so ShowSelectedChip can enable it only while a chip is
            // selected.
            _btnAdd = ButtonBar.AddSmallButton("Add Chip", OnAddClicked);
            _btnDelete = ButtonBar.AddSmallButton("Delete Chip", OnDeleteClicked);
            ButtonBar.AddEmptyButtonSpace();
        }

        public override void OnAppearing()
        {
            // With nothing selected and chips in the list, the first chip is selected before the
            // controls load.
            base.OnAppearing();
            // The chip may have been changed on the Chip Colours page, so the page is reloaded.
            if (_listView.SelectedChip == null && _listView.ChildViews.Count > 0)
                _listView.SelectItem(_listView.ChildViews[0]);
            ShowSelectedChip();
        }

        /// <summary>
        /// Adds a copy of the selected chip after it, or a white chip of value 1 when none is
        /// selected.
        /// </summary>
        void OnAddClicked()
        {
            // -1 when nothing is selected, so the new chip goes to index 0; otherwise right after
            // the selection, e.g. selection 2 puts it at 3, and it becomes the selection.
            int pos = _listView.SelectedItemIndex;
            var newChip = pos == -1
                ? new XChip { ChipColor = Color.White, ChipValue = 1, ShowChip = true }
                : new XChip(_listView.SelectedChip);
            BlindsModel.ChipList.Insert(pos + 1, newChip);
            _listView.SelectedChip = newChip;
        }

        void OnDeleteClicked()
        {
            // Deleting with nothing selected does nothing.
            int pos = _listView.SelectedItemIndex;
            if (pos == -1) return;
            // The selection moves to the chip now at that index, or back one when the last chip
            // went; e.g. 4 chips, delete index 3: count 3, so index 2 is selected, and deleting
            // the only chip leaves -1.
            BlindsModel.ChipList.RemoveAt(pos);
            if (pos >= BlindsModel.ChipList.Count)
                pos--;
            _listView.SelectedItemIndex = pos;
        }

        void OnEditCustomColorClicked()
        {
            var chip = _listView.SelectedChip;
            // Leaves without navigating when no chip is selected.
            if (!XLog.AssertNotNull(chip, "SelectedChip")) return;

            // The Chip Colours page reads EditChip; EditChipOriginalColors holds a new XChip made
            // from it before any colour edit.
            ControlsViewModel.EditChip = chip;
            ControlsViewModel.EditChipOriginalColors = new XChip(chip);
            ControlsViewModel.NavigateTo(XPageViewType.ChipColours, true);
        }

        async void OnResetClicked()
        {
            // Cancel leaves the chip list as it is.
            if (!await XMessageBox.ShowMessageAsync("Replace all chips with the default start-up set?", "Load Default Chip Set", XMessageBoxButtons.OkCancel))
                return;
            BlindsModel.ChipList.ResetToDefaultChipList();
            // After the reset the first chip is selected.
            _listView.SelectedItemIndex = 0;
        }

        void _colorTable_Click(object sender, XViewUIEventArgs e)
        {
            // Only the colour squares are XTextViews; a click from any other view is ignored.
            if (e.OriginatingView is not XTextView) return;
            var chip = _listView.SelectedChip;
            if (chip == null) return;
            chip.ChipColor = e.OriginatingView.BackColor;
            // The stripe is reset to the default for the new main colour, so HighlightTableColor
            // then marks the clicked square.
            chip.ChipStripeColor = chip.DefaultStripeColor();
        }

        void ShowSelectedChip()
        {
            // Chip changes can reach this method off the UI thread; it posts itself there and
            // returns.
            if (!XObject.OnUIThread)
            {
                XObject.PostToUIThread(ShowSelectedChip);
                return;
            }

            // Set so the ValueChanged and CheckedChanged handlers skip writing the loaded values
            // back.
            _loading = true;
            var chip = _listView.SelectedChip;
            _numChipValue.Enabled = chip != null;
            _chkShowChip.Enabled = chip != null;
            _chkShowChip.Visible = chip != null;
            if (_btnDelete != null)
                _btnDelete.Enabled = chip != null;
            _chipImage.Chip = chip;
            if (chip != null)
            {
                // Value, check and highlight load only with a chip; without one the controls are
                // disabled and keep their last values.
                HighlightTableColor(chip.ChipColor, chip.ChipStripeColor);
                _numChipValue.Value = chip.ChipValue;
                _chkShowChip.Checked = chip.ShowChip;
            }
            _loading = false;
        }

        XTableLayoutView ColorTable()
        {
            var tableLayout = new XTableLayoutView();
            tableLayout.WidthFillParent = true;
            tableLayout.Padding = new XThickness(Theme.LeftIndent, 6, Theme.LeftIndent / 2, 6);
            // The grid has six columns: colour i goes to row i / 6, column i % 6, e.g. index 8 to
            // row 1, column 2.
            Color[] colors = XChipList.Colors;
            for (int index = 0; index < colors.Length; index++)
                tableLayout.SetCellView(index / 6, index % 6, ColorSquare(colors[index]));
            tableLayout.SetAllColumnWidths(1);
            return tableLayout;
        }

        static XView ColorSquare(Color c, int minWidth = 0)
        {
            var label = new XTextView(" ");
            label.FillParent = true;
            label.BackColor = c;
            label.BorderColor = Color.DarkGray;
            label.MinimumContentWidth = minWidth;
            label.MarginsAll = 4;
            label.BordersAll = 1;
            return label;
        }

        /// <summary>
        /// Marks the table square of the chip's colour; a colour pair not in the table is shown
        /// and marked in the custom squares.
        /// </summary>
        void HighlightTableColor(Color mainColor, Color stripeColor)
        {
            // Colours are compared by ARGB, since System.Drawing Color equality treats a named
            // colour and an unnamed one of the same ARGB as different.
            bool defaultStripe = stripeColor.ToArgb() == XChip.DefaultStripeColor(mainColor).ToArgb();
            bool noneSelected = true;
            _colorTable.SuspendLayout();
            foreach (XView square in _colorTable.ChildViews)
            {
                // A square is marked only when the stripe is the default for the main colour and
                // the square's colour matches; a grid colour with another stripe marks none.
                bool selected = defaultStripe && square.BackColor.ToArgb() == mainColor.ToArgb();
                noneSelected &= !selected;
                // Margin plus border is 5 either way (4 + 1 or 0 + 5), so marking a square
                // thickens its frame without changing its size.
                square.MarginsAll = selected ? 0 : 4;
                square.BordersAll = selected ? 5 : 1;
            }
            _colorTable.ResumeLayout();

            // When a grid square matches, the custom squares keep their last pair.
            if (noneSelected)
            {
                _customChipMainColorSquare.BackColor = mainColor;
                _customChipStripeColorSquare.BackColor = stripeColor;
            }
            // The custom pair is drawn as one block: inner edges have no margin or border, and
            // outer edges switch between 4 + 1 and 0 + 5, like the grid squares.
            _customChipMainColorSquare.Margins = noneSelected ? new XThickness(0) : new XThickness(4, 4, 0, 4);
            _customChipStripeColorSquare.Margins = noneSelected ? new XThickness(0) : new XThickness(0, 4, 4, 4);
            _customChipMainColorSquare.Borders = noneSelected ? new XThickness(5, 5, 0, 5) : new XThickness(1, 1, 0, 1);
            _customChipStripeColorSquare.Borders = noneSelected ? new XThickness(0, 5, 5, 5) : new XThickness(0, 1, 1, 1);
        }
    }
}
