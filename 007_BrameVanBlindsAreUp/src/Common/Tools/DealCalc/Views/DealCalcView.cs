/*
 * Builds the screen of a deal calculator from two panes. The input pane holds player name and
 * stack edit boxes beside prize edit boxes. The output pane holds a Calculate button, a results
 * table, a message line and a rounding-step picker. Every input and output control is bound by
 * property name to the DealCalcViewModel given to the constructor, so values move between controls
 * and view model through those bindings. On each resize the view recomputes its orientation, and
 * the orientation handler then moves the output pane beside or below the input pane. Both panes
 * are built once in the constructor and are only rearranged afterwards.
 */
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Common.Tools.DealCalc.Views
{
    /// <summary>
    /// Cell (0,0) always holds the input pane; the output pane sits in cell (0,1) or cell (1,0)
    /// depending on orientation.
    /// </summary>
    public class DealCalcView : XTableLayoutView
    {
        readonly ViewModels.DealCalcViewModel _dealCalcViewModel;

        private XLinearLayoutView _inputView;
        private XLinearLayoutView _outputView;

        //
        // constructor
        //
        public DealCalcView(ViewModels.DealCalcViewModel dealCalcViewModel)
        {
            // The view model must be stored before the panes are built, because the builders read
            // its player list and bind to it.
            _dealCalcViewModel = dealCalcViewModel;

            // Both panes must exist before the orientation handler is tied in below, since that
            // handler places and styles them.
            CreateInputView();
            CreateOutputView();

            SetCellView(0, 0, _inputView);

            // Ties OnOrientationChanged to the Orientation property that OnSizeChanged assigns.
            BindAndRunNow("Orientation", OnOrientationChanged);
        }

        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            base.OnUIEvent(e);

            // A mouse down outside any text edit view hides the soft keyboard, while presses
            // inside an edit box leave it open.
            if (e.EventType == XViewUIEventType.MouseDown && !(e.OriginatingView is XTextEditView))
            {
                XPlatform.Native.HideSoftKeyboard();
            }
        }

        //
        // properties
        //
        XOrientation Orientation
        {
            // Horizontal is the value until the first size change sets it.
            get => Get(XOrientation.Horizontal, nameof(Orientation));
            set => Set(value, nameof(Orientation));
        }

        //
        // layout
        //
        public override void OnSizeChanged()
        {
            base.OnSizeChanged();

            // Recomputed from the current view rectangle on every resize; assigning it is what
            // drives the pane rearrangement.
            Orientation = ViewRect.Orientation();
        }

        private void OnOrientationChanged()
        {
            // Suspending layout batches the cell, width, border and scrolling changes into a
            // single relayout.
            SuspendLayout();
            if (Orientation == XOrientation.Horizontal)
            {
                // The output pane's old cell is emptied before the pane is placed in its new cell,
                // so it never occupies two cells.
                SetCellView(1, 0, null);
                SetCellView(0, 1, _outputView);
                // Two equal columns sit side by side, with a right border on the input pane as a
                // divider. Each pane scrolls on its own while the outer table stays fixed.
                SetColumnWidths(1, 1);

                _inputView.Borders = new XThickness(0, 0, 1, 0);
                _inputView.VerticalScrolling = true;

                _outputView.VerticalScrolling = true;

                VerticalScrolling = false;
            }
            else
            {
                // In the stacked layout the output pane moves under the input pane and the second
                // column gets width 0. Only the outer table scrolls, so both panes move together.
                SetCellView(0, 1, null);
                SetCellView(1, 0, _outputView);
                SetColumnWidths(1, 0);

                _inputView.Borders = new XThickness(0, 0, 0, 0);
                _inputView.VerticalScrolling = false;

                _outputView.VerticalScrolling = false;

                VerticalScrolling = true;
            }

            ResumeLayout();
        }

        //
        // input
        //

        private void CreateInputView()
        {
            _inputView = new XLinearLayoutView();
            _inputView.BorderColor = Color.Gray;

            var inputTableLayout = new XTableLayoutView();
            inputTableLayout.WidthFillParent = true;

            inputTableLayout.SetCellView(0, 0, CreatePlayerStackLayout(), XContentAlignment.TopCenter);
            inputTableLayout.SetCellView(0, 1, CreatePrizesLayout(), XContentAlignment.TopCenter);
            // Player stacks and prizes share the input pane at widths in the ratio 8 to 5.
            inputTableLayout.SetColumnWidths(8, 5);

            _inputView.Add(inputTableLayout);
        }

        private void CreateOutputView()
        {
            _outputView = new XLinearLayoutView();
            // The order of these adds is the top-to-bottom order of the output pane.
            _outputView.Add(CreateCalculateButton());
            _outputView.Add(CreateOutputTable());
            _outputView.Add(CreateOuputMessageRow());
            _outputView.Add(CreateRoundToNearestOption());
        }

        private XTableLayoutView CreatePlayerStackLayout()
        {
            var tableView = new XTableLayoutView();

            tableView.WidthFillParent = true;
            tableView.Padding = new XThickness(5, 0, 5, 10);
            tableView.Borders = new XThickness(0, 0, 0, 1);
            tableView.BorderColor = Color.LightGray;

            tableView.SetCellView(0, 0, NewHeader("Players"));
            tableView.SetCellView(0, 1, NewHeader("Stacks", 1));
            tableView.SetColumnWidths(1, 1);

            // Rows are created only here, one per entry of PlayerStacks as it stands when the view
            // is built.
            foreach (var playerStack in _dealCalcViewModel.PlayerStacks)
            {
                // RowCount gives the next free row index, starting at 1 below the header row.
                var row = tableView.RowCount;

                var editName = NewEditBox(row);
                editName.MaxTextLength = 20;
                editName.InputType = XTextEditInputType.Text;
                editName.EmptyTextMessage = playerStack.DefaultName;
                editName.BindToSource("Text", playerStack, nameof(Models.PlayerStack.Name));

                var editStack = NewEditBox(row, 1);
                editStack.MaxTextLength = 9;
                editStack.InputType = XTextEditInputType.Integer;
                editStack.EmptyTextMessage = ""; // leave blank
                // The stack box edits the text form StackEditString. When the box loses focus,
                // ReformatStackEditString is called on that player's entry.
                editStack.BindToSource("Text", playerStack, nameof(Models.PlayerStack.StackEditString));
                editStack.Bind("Focused", () => { if (!editStack.Focused) playerStack.ReformatStackEditString(); });

                tableView.SetCellView(row, 0, editName);
                tableView.SetCellView(row, 1, editStack);
            }

            return tableView;
        }

        private XTableLayoutView CreatePrizesLayout()
        {
            var tableView = new XTableLayoutView();
            tableView.WidthFillParent = true;
            tableView.Borders = new XThickness(1, 0, 0, 1);
            tableView.BorderColor = Color.LightGray;
            tableView.Padding = new XThickness(0, 0, 5, 10);

            tableView.SetCellView(0, 1, NewHeader("Prizes"));

            tableView.SetColumnWidths(-1, -2); // percentage widths

            // The number of prize rows is fixed at six.
            for (var prizeNum = 1; prizeNum <= 6; prizeNum++)
            {
                var row = tableView.RowCount;

                var labelPrize = NewPrizeLabel(prizeNum);

                var editPrize = NewEditBox(row, 1);
                // The place number is stored on the box and read back in the focus handler. A
                // lambda capturing prizeNum would share the single for-loop variable, which holds
                // 7 once the loop ends.
                editPrize["PrizeNum"] = prizeNum;
                editPrize.MaxTextLength = 9;
                editPrize.InputType = XTextEditInputType.Integer;
                editPrize.EmptyTextMessage = "";
                // Each box binds to a per-place property whose name the view model builds from the
                // place number.
                editPrize.BindToSource("Text", _dealCalcViewModel, _dealCalcViewModel.InputPrizeEditStringPropertyName(prizeNum));
                editPrize.Bind("Focused", () => { if (!editPrize.Focused) _dealCalcViewModel.ReformatPrizeEditString(editPrize.IntProperty("PrizeNum")); });

                tableView.SetCellView(row, 0, labelPrize);
                tableView.SetCellView(row, 1, editPrize);
            }

            return tableView;
        }

        private XTextView NewHeader(string text, int cellIndex = 0)
        {
            return new XTextView(text) { Margins = new XThickness(cellIndex == 0 ? 5 : 0, 5, 5, 0) };
        }

        /// <summary>
        /// The left margin is 5 only in column 0, and the top margin is 0 only in row 1, the first
        /// row under the header; rows below it are spaced 5 apart.
        /// </summary>
        private XTextEditView NewEditBox(int row, int cellIndex = 0)
        {
            return new XTextEditView
            {
                Margins = new XThickness(cellIndex == 0 ? 5 : 0, row == 1 ? 0 : 5, 5, 0),
                SingleLine = true,
                WordWrap = false,
                BordersAll = 1,
                PaddingAll = 5,
                BackColor = Color.White,
                TextAlign = XContentAlignment.MiddleLeft,
            };
        }

        /// <summary>
        /// A top margin of 0 for prize 1 lines the label up with the first edit box row.
        /// </summary>
        private XTextView NewPrizeLabel(int prizeNum)
        {
            return new XTextView(prizeNum.ToString())
            {
                TextAlign = XContentAlignment.MiddleCenter,
                Margins = new XThickness(5, prizeNum == 1 ? 0 : 5, 5, 0)
            };
        }

        private XView CreateCalculateButton()
        {
            // Pressing the button calls the view model's Calculate method directly.
            var btnCalculate = new XCustomButton("Calculate", _dealCalcViewModel.Calculate);
            btnCalculate.MarginsAll = 10;

            var containerView = new XTableLayoutView();
            containerView.WidthFillParent = true;
            containerView.SetCellView(0, 0, btnCalculate, XContentAlignment.MiddleCenter);

            // While IsCalculating is true the button is disabled and shows "Calculating...", so it
            // cannot be pressed again until the flag clears.
            Bind(_dealCalcViewModel, nameof(Common.Tools.DealCalc.ViewModels.DealCalcViewModel.IsCalculating), () =>
            {
                if (_dealCalcViewModel.IsCalculating)
                {
                    btnCalculate.Enabled = false;
                    btnCalculate.Text = "Calculating...";
                }
                else
                {
                    btnCalculate.Text = "Calculate";
                    btnCalculate.Enabled = true;
                }
            });

            return containerView;
        }

        private XTableLayoutView CreateOutputTable()
        {
            XTextView NewOutputHeader(string text)
            {
                return new XTextView(text)
                {
                    TextAlign = XContentAlignment.MiddleCenter,
                    BackColor = Color.WhiteSmoke,
                    Borders = new XThickness(0, 0, 0, 1),
                    BorderColor = Color.LightGray
                };
            }

            // cellIndex here is the place number 1 to 6. It picks the row colour (odd places
            // white) and builds the bound property names. Visibility binds to that place's
            // OutputRowVisible, so unused rows can be hidden.
            XTextView NewOutputText(string propertySuffix, int cellIndex)
            {
                var textView = new XTextView();
                textView.TextAlign = XContentAlignment.MiddleCenter;
                textView.BackColor = cellIndex % 2 == 1 ? Color.White : Color.WhiteSmoke;
                textView.BindVisibleTo(_dealCalcViewModel, _dealCalcViewModel.OutputPropertyName("OutputRowVisible", cellIndex));
                textView.BindTextTo(_dealCalcViewModel, _dealCalcViewModel.OutputPropertyName(propertySuffix, cellIndex));
                return textView;
            }

            var tableLayout = new XTableLayoutView();
            tableLayout.WidthFillParent = true;
            tableLayout.BordersAll = 1;
            tableLayout.BorderColor = Color.LightGray;
            tableLayout.Margins = new XThickness(10, 0, 10, 0);

            var row = 0;
            int col = 0;

            tableLayout.SetCellView(row, col++, NewOutputHeader("Player"));
            tableLayout.SetCellView(row, col++, NewOutputHeader("Prize"));
            tableLayout.SetCellView(row, col++, NewOutputHeader("ICM"));
            tableLayout.SetCellView(row, col++, NewOutputHeader("Chip-Chop"));
            // All four result columns get equal width.
            tableLayout.SetAllColumnWidths(1);

            // Header row 0 is followed by rows 1 to 6, one per place, each showing player, prize,
            // ICM and chip-chop values.
            for (var prizeNum = 1; prizeNum <= 6; prizeNum++)
            {
                row = tableLayout.RowCount;
                col = 0;

                tableLayout.SetCellView(row, col++, NewOutputText("OutputPlayerName", prizeNum));
                tableLayout.SetCellView(row, col++, NewOutputText("OutputPrizeFormatted", prizeNum));
                tableLayout.SetCellView(row, col++, NewOutputText("OutputICMFormatted", prizeNum));
                tableLayout.SetCellView(row, col++, NewOutputText("OutputChipChopFormatted", prizeNum));
            }

            return tableLayout;
        }

        private XView CreateOuputMessageRow()
        {
            var messageTextView = new XTextView();
            messageTextView.WidthFillParent = true;
            messageTextView.TextAlign = XContentAlignment.MiddleCenter;
            // The message line shows whatever text the view model puts in OutputMessage.
            messageTextView.BindTextTo(_dealCalcViewModel, nameof(Common.Tools.DealCalc.ViewModels.DealCalcViewModel.OutputMessage));

            return messageTextView;
        }

        private XView CreateRoundToNearestOption()
        {
            var lblText = new XTextView("Round to nearest:");
            lblText.Margins = new XThickness(10, 0);

            var spnValue = new XNumericUpDownDecimal2();
            spnValue.WidthFillParent = true;
            // The lowest step of 0.01 matches CommonConfig.MinRoundToNearest, and the picker
            // starts at 1.
            spnValue.MinValue = 0.01;
            spnValue.MaxValue = 101000;
            spnValue.Increment = 1;
            spnValue.Value = 1;
            // Preset steps come from CommonConfig, and the chosen value is written to the view
            // model's RoundToNearest.
            spnValue.ValueList = CommonConfig.RoundToNearestArray();
            spnValue.ValueTextAlign = XContentAlignment.MiddleCenter;
            spnValue.BindToSource("Value", _dealCalcViewModel, nameof(_dealCalcViewModel.RoundToNearest));

            var tableLayout = new XTableLayoutView();
            tableLayout.SetCellView(0, 0, lblText, XContentAlignment.MiddleLeft);
            tableLayout.SetCellView(0, 1, spnValue, XContentAlignment.MiddleLeft);
            return tableLayout;
        }
    }
}
