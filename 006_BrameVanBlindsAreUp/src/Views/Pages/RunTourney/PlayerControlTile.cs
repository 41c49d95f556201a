/*
 * Shows one tracked player count in a bordered tile, with an add button, an undo button and a max
 * readout. The count's kind is picked by a PlayerTrackingValue. The tile's own properties are
 * stored through Set and Get and bound to child views, so a change to CurrentValue or MaxValue
 * updates the text and the max colour through the Bind callbacks. CurrentValue and MaxValue are
 * bound to the PayCalc properties whose names the action supplies, and the buttons' Enabled states
 * follow CanAdd and CanUndo properties on the game status. A click either runs a callback given
 * through SetAddUndoActions or steps CurrentValue locally within zero to MaxValue, then flashes
 * the background.
 */
using System;
using System.Drawing;
using System.Linq;
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.RunTourney
{
    public partial class PlayerControlTile : XTableLayoutView
    {
        public PlayerControlTile(PlayerTrackingValue playerTrackingValue, GameStatusModel gameStatus)
        {
            PlayerTrackingValue = playerTrackingValue;
            // The enum value is cast to int and used as an index into Actions, so the enum's order
            // must match the order of that array.
            _action = PlayerTrackingAction.Actions[(int)playerTrackingValue];
            _gameStatus = gameStatus;
            var payCalc = _gameStatus.PayCalc;

            // The property names are built by prefixing, so an action value name of "Rebuys" gives
            // "CanAddRebuys" and "CanUndoRebuys"; the game status must expose properties with
            // exactly these names for the Enabled bindings below to resolve.
            _gameStatusCanAddPropertyName = "CanAdd" + _action.PayCalcCurrentValuePropertyName;
            _gameStatusCanUndoPropertyName = "CanUndo" + _action.PayCalcCurrentValuePropertyName;

            _btnAdd = NewAddButton(_action.ActionTextColor);
            
            _txtValueLabel = NewLabel(big: true);
            _txtValueText = NewLabel(big: true, bold: true);
            _btnUndo = NewUndoButton();
            _txtUndoMessage = NewLabel();
            _txtMax = NewLabel();

            _normalBackColor = BackColor;
            // The normal colour is captured once, at construction, and the delayed restore returns
            // to it; the flash colour lies halfway between that colour and the action colour.
            _clickedBackColor = XUtils.Interpolate(_normalBackColor, _action.ActionTextColor, 0.5);

            _txtValueLabel.TextAlign = XContentAlignment.MiddleRight;
            _txtValueText.TextAlign = XContentAlignment.MiddleCenter;
            _txtMax.TextAlign = XContentAlignment.MiddleCenter;

            AddButtonText = "+ " + _action.TileSingularTitle;
            ValueLabel = _action.TilePluralTitle + ":";

            // Bind the Text of the Child Controls to Us
            _btnAdd.BindToSource("Text", this, "AddButtonText");
            _btnAdd.BindToSource("Visible", this, "ShowAddButton");

            _txtValueLabel.BindToSource("Text", this, "ValueLabel");
            _txtValueText.BindToSource("Text", this, "ValueText");
            _btnUndo.BindToSource("Text", this, "UndoButtonText");
            _txtMax.BindToSource("Text", this, "MaxText");
            _txtMax.BindToSource("Visible", this, "ShowMaxValue");

            // Bind our Button's Enabled property to our GameController.CanX values
            _btnAdd.BindToSource("Enabled", _gameStatus, _gameStatusCanAddPropertyName);
            _btnUndo.BindToSource("Enabled", _gameStatus, _gameStatusCanUndoPropertyName);

            // Bind our Value to the Value from our BuildPayoutCalculator
            // And to our max values
            Bind("CurrentValue", OnCurrentValueChanged);
            Bind("MaxValue", OnMaxValueChanged);
            Bind("ShowMaxValue", UpdateUndoMaxValueLayout);
            Bind("UndoMessageText", UpdateUndoMaxValueLayout);

            UndoButtonText = "Undo";
            ShowAddButton = true;
            ShowMaxValue = true;

            // The max colour is also re-evaluated whenever the game status's CanAdd property for
            // this action changes.
            Bind(_gameStatus, _gameStatusCanAddPropertyName, UpdateTileState);

            // The grid puts the add button in row 0 across both columns, the label and value in
            // row 1, and undo and max in row 2, with columns sized 5 to 3.
            SetCellView(0, 0, _btnAdd);
            SetColSpan(0, 0, 2);

            SetCellView(1, 0, _txtValueLabel);
            SetCellView(1, 1, _txtValueText);

            SetCellView(2, 0, _btnUndo);
            SetCellView(2, 1, _txtMax);

            SetColumnWidths(5, 3);

            // This is set only after the grid is built, and UpdateUndoMaxValueLayout skips its
            // cell swap while it is null, so any layout callback that fires earlier in the
            // constructor does nothing.
            _locationUndoCell = new Tuple<int, int>(2, 0);

            MarginsAll = 1;
            BordersAll = 1;
            BorderColor = Theme.MainBorderColor;
            BorderCornerRadius = 6;
            PaddingAll = 3;

            // These bindings are made after the local change callbacks are registered, so values
            // coming from PayCalc reach OnCurrentValueChanged and OnMaxValueChanged.
            BindToSource("MaxValue", payCalc, _action.PayCalcMaxValuePropertyName);
            BindToSource("CurrentValue", payCalc, _action.PayCalcCurrentValuePropertyName);

            // This task puts back the normal colour after its 500 delay, and FlashBackcolor starts
            // it again on each click.
            _delayedRestoreBackColor = new XDelayedTask(() =>
            {
                BackColor = _normalBackColor;
            }, 500, true);

            //////////////////////////////////////////////////
            /// Add Click Handlers
            //////////////////////////////////////////////////
            _btnAdd.Click += (s, e) => { OnAddClicked(); };
            _btnUndo.Click += (s, e) => { OnUndoClicked(); };

            // Both are run once so that the undo cell and the max colour are correct even if no
            // change notification has fired yet.
            UpdateUndoMaxValueLayout();
            UpdateTileState();
        }

        public string UndoMessageText { get { return GetString(defaultValue: "", propertyName: "UndoMessageText"); } set { Set(value, "UndoMessageText"); } }

        /// <summary>
        /// Only the button label changes to a minus; a click still goes through OnAddClicked, which
        /// increments unless an add action has been set.
        /// </summary>
        public void ShowAsMinus()
        {
            this.AddButtonText = "- " + _action.TileSingularTitle;
        }

        /// <summary>
        /// When set, these callbacks replace the built-in step and the flash for their button;
        /// passing null for one keeps the default behaviour for that button.
        /// </summary>
        public void SetAddUndoActions(Action<PlayerControlTile> addAction, Action<PlayerControlTile> undoAction)
        {
            _addAction = addAction;
            _undoAction = undoAction;
        }

        public bool ShowAddButton { set { Set(value, "ShowAddButton"); } }
        public bool ShowMaxValue { get { return GetBool(false, "ShowMaxValue"); } set { Set(value, "ShowMaxValue"); } }

        public string AddButtonText { set { Set(value, "AddButtonText"); } }
        string ValueLabel { set { Set(value, "ValueLabel"); } }
        public int CurrentValue { get { return GetInt(defaultValue: 0, propertyName: "CurrentValue"); } set { Set(value, "CurrentValue"); } }
        string UndoButtonText { set { Set(value, "UndoButtonText"); } }
        public int MaxValue { get { return GetInt(defaultValue: 0, propertyName: "MaxValue"); } }

        string ValueText { set { Set(value, "ValueText"); } }

        string MaxText { set { Set(value, "MaxText"); } }

        /// <summary>
        /// The maximum font size is a multiple of the tile's FontSize: big and bold 1.2, big 1.0,
        /// otherwise 0.8, so a FontSize of 20 gives 24, 20 or 16.
        /// </summary>
        XTextView2 NewLabel(bool big = false, bool bold = false)
        {
            var txtView = new XTextView2("") { Padding = new XThickness(6, 0),
                                               AutoSize = true };

            if (big)
            {
                if (bold)
                    txtView.AutoSizeMaxFontSize = this.FontSize * 1.2f;
                else
                    txtView.AutoSizeMaxFontSize = this.FontSize;
            }
            else
                txtView.AutoSizeMaxFontSize = this.FontSize * 0.8f;
            if (bold)
                txtView.BoldFont = true;
            return txtView;
        }

        XCustomButton2 NewAddButton(Color addButtonTextColor)
        {
            var btn = new XCustomButton2();
            btn.MaxFontSize = this.FontSize * 1.2f;
            btn.BoldFont = true;
            btn.Padding = new XThickness(6, 2, 6, 5);
            btn.ForeColor = addButtonTextColor;
            return btn;
        }

        XCustomButton2 NewUndoButton()
        {
            var btn = new XCustomButton2();
            // Have to turn this off because we can swap the cells around.
            btn.GoneWhenNotVisible = false;
            btn.MaxFontSize = this.FontSize * 0.9f;
            btn.Padding = new XThickness(6, 0, 6, 3);
            return btn;
        }

        void OnCurrentValueChanged()
        {
            // "N0" gives group separators and no decimals, so 1234 shows as "1,234" in an en-US
            // culture.
            this.ValueText = this.CurrentValue.ToString("N0");
            UpdateTileState();
        }

        void OnMaxValueChanged()
        {
            // The word "Max" and the number sit on two lines.
            this.MaxText = string.Format("Max\n{0:N0}", this.MaxValue);
            UpdateTileState();
        }

        void UpdateTileState()
        {
            int currentValue = CurrentValue;
            int maxValue = this.MaxValue;
            // The max text turns red once current reaches max, for example 10 of 10; with both
            // values at their default of 0 it is red as well.
            _txtMax.ForeColor = currentValue >= maxValue ? Color.Red : this.ForeColor;
        }

        /// <summary>
        /// With no undo message, the undo button fills its single cell. With a message, the message
        /// label takes over that cell and spans both columns when the max readout is hidden.
        /// Suspending layout keeps the span and view swap from being laid out separately.
        /// </summary>
        void UpdateUndoMaxValueLayout()
        {
            SuspendLayout();
            if (_locationUndoCell != null)
            {
                string undoMessageText = UndoMessageText;
                if (string.IsNullOrEmpty(undoMessageText))
                {
                    SetColSpan(_locationUndoCell.Item1, _locationUndoCell.Item2, 1);
                    SetCellView(_locationUndoCell.Item1, _locationUndoCell.Item2, _btnUndo);
                }
                else
                {
                    SetColSpan(_locationUndoCell.Item1, _locationUndoCell.Item2, this.ShowMaxValue ? 1 : 2);
                    SetCellView(_locationUndoCell.Item1, _locationUndoCell.Item2, _txtUndoMessage);
                    _txtUndoMessage.Text = undoMessageText;
                    _txtUndoMessage.RequiresLayout();
                }
            }
            ResumeLayout();
        }

        void OnAddClicked()
        {
            if (_addAction != null)
            {
                _addAction(this);
                return;
            }
            // The value is raised only while the result stays within MaxValue, so 9 of 10 becomes
            // 10 and 10 of 10 stays 10; the flash happens either way.
            int proposedCurrentValue = this.CurrentValue + 1;
            if (proposedCurrentValue <= this.MaxValue)
            {
                this.CurrentValue = proposedCurrentValue;
            }
            FlashBackcolor();
        }

        void OnUndoClicked()
        {
            if (_undoAction != null)
            {
                _undoAction(this);
                return;
            }
            // The value never goes below zero, so 0 stays 0, but the tile still flashes.
            int proposedCurrentValue = this.CurrentValue - 1;
            if (proposedCurrentValue >= 0)
            {
                this.CurrentValue = proposedCurrentValue;
            }
            FlashBackcolor();
        }

        public void FlashBackcolor()
        {
            // The restore task is started before the colour is set, so repeated clicks restart the
            // wait and the tile stays flashed until the clicks stop.
            _delayedRestoreBackColor.Start();
            this.BackColor = _clickedBackColor;
        }
    }
}
