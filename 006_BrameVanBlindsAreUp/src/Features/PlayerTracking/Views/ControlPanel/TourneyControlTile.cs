/*
 * A counter tile for one player-tracking type, with an add button across the top, a title and
 * value in the middle, and an undo button beside the maximum at the bottom. CurrentValue and
 * MaxValue are bound to the payout-calculator properties named by the type's PlayerTrackingAction.
 * The buttons are enabled through CanAdd and CanUndo properties on the game status. Clicks go to
 * the owner's add and undo delegates when these are set; otherwise the tile changes its own count.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.ControlPanel
{
    public partial class TourneyControlTile : XTableLayoutView
    {
        public TourneyControlTile(PlayerTrackingType playerTrackingType, GameStatusModel gameStatus)
        {
            // Initialize

            this.PlayerTrackingType = playerTrackingType;
            // The tracking type's integer value indexes PlayerTrackingAction.Actions, so that
            // array's order must match the enum.
            _action                 = PlayerTrackingAction.Actions[(int)playerTrackingType];
            _gameStatus             = gameStatus;
            var payCalc             = _gameStatus.PayCalc;

            // Names are built from the action's value property: a value property X gives CanAddX
            // and CanUndoX. The game status needs properties with exactly these names for the
            // enable bindings below.
            _gameStatusCanAddPropertyName  = "CanAdd" +  _action.PayCalcCurrentValuePropertyName;
            _gameStatusCanUndoPropertyName = "CanUndo" + _action.PayCalcCurrentValuePropertyName;

            _btnAdd  = NewAddButton(_action.ActionTextColor);
            _txtValueLabel = NewLabel(big:true);
            _txtValueText  = NewLabel(big:true, bold:true);
            _btnUndo       = NewUndoButton();
            _txtUndoMessage      = NewLabel();
            _txtMax   = NewLabel();

            _normalBackColor  = BackColor;
            // The flash colour is the halfway blend between the normal background and the action's
            // text colour.
            _clickedBackColor = XUtils.Interpolate(_normalBackColor, _action.ActionTextColor, 0.5);

            _txtValueLabel.TextAlign = XContentAlignment.MiddleRight;
            _txtValueText .TextAlign = XContentAlignment.MiddleCenter;
            _txtMax .TextAlign       = XContentAlignment.MiddleCenter;

            AddButtonText = "+ " + _action.TileSingularTitle;
            ValueLabel    = _action.TilePluralTitle + ":";

            // Subscribe

            _btnAdd            .BindToSource(nameof(_btnAdd.Text),           this,       nameof(AddButtonText));
            _btnAdd            .BindToSource(nameof(_btnAdd.Visible),        this,       nameof(ShowAddButton));
            _txtValueLabel     .BindToSource(nameof(_txtValueLabel.Text),    this,       nameof(ValueLabel));
            _txtValueText      .BindToSource(nameof(_txtValueText.Text),     this,       nameof(ValueText));
            _btnUndo           .BindToSource(nameof(_btnUndo.Text),          this,       nameof(UndoButtonText));
            _txtMax            .BindToSource(nameof(_txtMax.Text),           this,       nameof(MaxText));
            _txtMax            .BindToSource(nameof(_txtMax.Visible),        this,       nameof(ShowMaxValue));

            // Button enablement comes from the game status, not from this tile's own CurrentValue
            // and MaxValue.
            _btnAdd            .BindToSource(nameof(_btnAdd.Enabled),        _gameStatus,   _gameStatusCanAddPropertyName);
            _btnUndo           .BindToSource(nameof(_btnUndo.Enabled),       _gameStatus,   _gameStatusCanUndoPropertyName);

            // These handlers keep the shown text and the max colour in step with values pushed in
            // from the pay calc.
            Bind(nameof(CurrentValue),       OnCurrentValueChanged,    false);
            Bind(nameof(MaxValue),           OnMaxValueChanged,        false);
            Bind(nameof(ShowMaxValue),       UpdateUndoMaxValueLayout, false);
            Bind(nameof(UndoMessageText),    UpdateUndoMaxValueLayout, false);

            UndoButtonText = "Undo";
            ShowAddButton  = true;
            ShowMaxValue   = true;

            _delayedRestoreBackColor = new XDelayedTask(() => BackColor = _normalBackColor, 500, true);

            _btnAdd   .Click     += (s, e) => OnAddClicked();
            _btnUndo  .Click     += (s, e) => OnUndoClicked();

            // Rechecks the max colour whenever the game status's add ability changes.
            Bind(_gameStatus, _gameStatusCanAddPropertyName, UpdateTileState, false);

            // Layout

            SetCellView(0, 0, _btnAdd);
            SetColSpan (0, 0, 2);

            // Row 0 holds the add button across both columns, row 1 the title and value, and row 2
            // the undo button and max; the columns are weighted 5 to 3.
            SetCellView(1, 0, _txtValueLabel);
            SetCellView(1, 1, _txtValueText);

            SetCellView(2, 0, _btnUndo);
            SetCellView(2, 1, _txtMax);

            SetColumnWidths(5, 3);

            // Assigned only after ShowMaxValue was first set above, and that setter's binding
            // already runs UpdateUndoMaxValueLayout; the null check there skips that early call.
            _locationUndoCell = new Tuple<int,int>(2,0);

            MarginsAll        = 1;
            BordersAll        = 1;  
            BorderColor       = Theme.MainBorderColor;
            BorderCornerRadius = 6;
            PaddingAll         = 3;

            // Bindings

            BindToSource(nameof(MaxValue),     payCalc, _action.PayCalcMaxValuePropertyName);
            BindToSource(nameof(CurrentValue), payCalc, _action.PayCalcCurrentValuePropertyName);

            // Run once here so the undo cell and max colour match the bound values from the start.
            UpdateUndoMaxValueLayout();

            UpdateTileState();
        }


        /// <summary>
        /// Only the label changes; the add delegate and counting stay the same.
        /// </summary>
        public void ShowAsMinus()
        {
            AddButtonText = "- " + _action.TileSingularTitle;
        }

        /// <summary>
        /// When set, clicks go to these delegates instead of the tile's local increment and
        /// decrement.
        /// </summary>
        public void SetAddUndoActions(Action<TourneyControlTile> addAction, Action<TourneyControlTile> undoAction)
        {
            _addAction  = addAction;
            _undoAction = undoAction;
        }

        /// <summary>
        /// Empty by default; a non-empty value makes UpdateUndoMaxValueLayout show it in the undo
        /// cell.
        /// </summary>
        public string UndoMessageText
        {
            get
            {
                return GetString(defaultValue: "", propertyName: nameof(UndoMessageText));
            }
            set
            {
                Set(value, propertyName: nameof(UndoMessageText));
            }
        }

        public bool ShowAddButton
        {
            set
            {
                Set(value, nameof(ShowAddButton));
            }
        }

        public bool ShowMaxValue
        {
            get
            {
                return GetBool(defaultValue: false, nameof(ShowMaxValue));
            }
            set
            {
                Set(value, nameof(ShowMaxValue));
            }
        }

        public string       AddButtonText {set{Set(value, nameof(AddButtonText));}}
        private string      ValueLabel    {set{Set(value, nameof(ValueLabel));}}
        public int          CurrentValue    
        {
            get
            {
                return GetInt(defaultValue: 0, nameof(CurrentValue));
            }
            set
            {
                Set(value, nameof(CurrentValue));
            }
        }

        private string      UndoButtonText{set{Set(value, nameof(UndoButtonText));}}

        /// <summary>
        /// Read-only on the tile; its value arrives through the binding to the pay calc's max
        /// property and defaults to 0.
        /// </summary>
        public int          MaxValue => GetInt(defaultValue:0, nameof(MaxValue));

        private string      ValueText   {set{Set(value, nameof(ValueText));}}
        private string      MaxText     {set{Set(value, nameof(MaxText));}}


        private XCustomButton2 NewAddButton(Color addButtonTextColor)
        {
            var button = new XCustomButton2();
            button.MaxFontSize = FontSize * 1.2f;
            button.BoldFont    = true;
            button.Padding     = new XThickness(6, 2, 6, 5);
            button.ForeColor   = addButtonTextColor;
            return button;
        }

        private XCustomButton2 NewUndoButton()
        {
            var button = new XCustomButton2();
            button.GoneWhenNotVisible    = false;
            button.MaxFontSize           = FontSize * 0.9f;
            button.Padding               = new XThickness(6, 0, 6, 3);
            return button;
        }

        /// <summary>
        /// Auto-size font cap: 1.2 × FontSize for big and bold, 1.0 × for big, otherwise 0.8 ×.
        /// With FontSize 12 that gives 14.4, 12 and 9.6.
        /// </summary>
        private XTextView2 NewLabel(bool big = false, bool bold = false)
        {
            var lbl       = new XTextView2("");
            lbl.Padding   = new XThickness(6, 0);
            lbl.AutoSize  = true;

            if (big && bold)
                lbl.AutoSizeMaxFontSize = FontSize * 1.2f;
            else if(big)
                lbl.AutoSizeMaxFontSize = FontSize;
            else
                lbl.AutoSizeMaxFontSize = FontSize * 0.8f;

            if (bold)
                lbl.BoldFont = true;

            return lbl;
        }

        private void OnCurrentValueChanged()
        {
            // N0 adds group separators and drops decimals, e.g. 1234 shows as 1,234 in an English
            // culture.
            ValueText = CurrentValue.ToString("N0");
            UpdateTileState();
        }

        private void OnMaxValueChanged()
        {
            // Two lines: a max of 2500 shows as "Max" with "2,500" beneath it.
            MaxText = String.Format("Max\n{0:N0}", MaxValue);
            UpdateTileState();
        }

        private void UpdateTileState()
        {
            int  value  = CurrentValue;
            int  max    = MaxValue;
            // The max turns red once the count reaches it; while MaxValue is still 0, a count of 0
            // already shows red.
            _txtMax.ForeColor = (value >= max) ? Color.Red : ForeColor;
        }


        /// <summary>
        /// Chooses what fills the undo cell at (2,0). With no message, the undo button takes one
        /// column. Otherwise the message text replaces it and spans both columns when the max label
        /// is hidden, as for the linked bounties tile.
        /// </summary>
        private void UpdateUndoMaxValueLayout()
        {
            SuspendLayout();

            if (_locationUndoCell != null)
            {
                string message = UndoMessageText;
                if (string.IsNullOrEmpty(message))
                {
                    SetColSpan  (_locationUndoCell.Item1, _locationUndoCell.Item2, 1);
                    SetCellView (_locationUndoCell.Item1, _locationUndoCell.Item2, _btnUndo);
                }
                else
                {
                    SetColSpan  (_locationUndoCell.Item1, _locationUndoCell.Item2, ShowMaxValue ? 1 : 2);
                    SetCellView (_locationUndoCell.Item1, _locationUndoCell.Item2, _txtUndoMessage);
                    _txtUndoMessage.Text = message;
                    _txtUndoMessage.RequiresLayout();
                }
            }
            
            ResumeLayout();
        }

        /// <summary>
        /// Without a delegate the tile counts locally, capped at MaxValue: at 5 of 5 it stays 5 but
        /// still flashes.
        /// </summary>
        private void OnAddClicked()
        {
            if (_addAction != null)
            {
                _addAction(this);
                return;
            }

            int value = CurrentValue + 1;
            if (value <= MaxValue)
                CurrentValue = value;
            FlashBackcolor();
        }

        /// <summary>
        /// A local undo never goes below zero.
        /// </summary>
        private void OnUndoClicked()
        {
            if (_undoAction != null)
            {
                _undoAction(this);
                return;
            }

            int value = CurrentValue - 1;
            if (value >= 0)
                CurrentValue = value;
            FlashBackcolor();
        }

        /// <summary>
        /// Starts the restore task, then shows the flash colour, which the task later sets back to
        /// the normal background.
        /// </summary>
        public void FlashBackcolor()
        {
            _delayedRestoreBackColor.Start();
            BackColor = _clickedBackColor;
        }
    }
}
