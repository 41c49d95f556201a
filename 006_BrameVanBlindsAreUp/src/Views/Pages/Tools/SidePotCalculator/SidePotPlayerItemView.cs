/*
 * One row of the side-pot players list. It holds a player-name editor, a numeric bet editor and a
 * delete button. Assigning SidePotPlayerBet moves both editors' bindings to that bet's PlayerName
 * and BetSizeEditString, and hides the row when the bet is null. This lets a parent reuse a fixed
 * set of rows by swapping bets in and out. When the bet editor loses focus, the bound bet
 * reformats its string and the editor text is rewritten from it. The delete button asks the shared
 * calculator model to remove whichever bet the row is showing at that moment.
 */
using System.Drawing;

using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models.Tools.SidePotCalculator;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.SidePotCalculator
{
    public class SidePotPlayerItemView : XTableLayoutView
    {
        //---------------------------------------------------------------------
        public SidePotPlayerItemView(SidePotCalculatorModel sidePotCalculatorModel)
        {
            // Kept only so the delete button can call RemovePlayer on the shared model.
            _sidePotCalculatorModel = sidePotCalculatorModel;

            WidthFillParent = true;
            // The row starts with no bet, so the handler run at the end of the constructor leaves
            // it hidden.
            SidePotPlayerBet = null;

            _editPlayerName = new XTextEditView();
            _editPlayerName.SingleLine = true;
            _editPlayerName.TextAlign = XContentAlignment.MiddleLeft;
            _editPlayerName.WordWrap = false;
            // Player names are capped at 20 characters, and bet text at 7 characters below.
            _editPlayerName.MaxTextLength = 20;
            _editPlayerName.InputType = XTextEditInputType.Text;
            _editPlayerName.Margins = new XThickness(10, 5, 5, 5);
            _editPlayerName.BordersAll = 1;
            _editPlayerName.PaddingAll = 5;
            _editPlayerName.BackColor = Color.White;

            _editBetSize = new XTextEditView();
            _editBetSize.SingleLine = true;
            _editBetSize.TextAlign = XContentAlignment.MiddleLeft;
            _editBetSize.WordWrap = false;
            _editBetSize.MaxTextLength = 7;
            _editBetSize.InputType = XTextEditInputType.Number;
            _editBetSize.Margins = new XThickness(10, 5, 5, 5);
            _editBetSize.BordersAll = 1;
            _editBetSize.PaddingAll = 5;
            _editBetSize.BackColor = Color.White;
            // Focus changes drive OnEditBetSizeFocusedChanged, which reformats the bet when the
            // editor is left.
            _editBetSize.Bind("Focused", OnEditBetSizeFocusedChanged);

            _btnDelete = new XCustomButton(" X ");
            _btnDelete.ForeColor = Color.DarkRed;
            _btnDelete.PaddingAll = 3;
            _btnDelete.Margins = new XThickness(10, 0, 10, 0);
            _btnDelete.FontSize *= 0.75f;
            // The lambda reads _boundSidePotPlayerBet at click time, so after a rebind it removes
            // the bet now shown, not the one bound when the row was built.
            _btnDelete.Click += (s, e) => _sidePotCalculatorModel.RemovePlayer(_boundSidePotPlayerBet);

            XTableLayoutView viewBet = new XTableLayoutView();
            viewBet.SetCellView(0, 0, _editBetSize);
            viewBet.SetCellView(0, 1, _btnDelete, XContentAlignment.MiddleRight);
            viewBet.SetColumnWidths(new float[] { -2, -1 });

            SetCellView(0, 0, _editPlayerName);
            SetCellView(0, 1, viewBet);
            SetColumnWidths(new float[] { 1, 1 });

            // Runs OnSidePotPlayerBetChanged now as well as on each later change, so the initial
            // null bet sets Visible to false straight away.
            BindAndRunNow("SidePotPlayerBet", OnSidePotPlayerBetChanged);
        }

        //---------------------------------------------------------------------
        public SidePotPlayerBet SidePotPlayerBet
        {
            // Stored in the base view's property store with a null default; Set raises the change
            // that triggers rebinding.
            get => Get<SidePotPlayerBet>(null);
            set => Set(value);
        }

        //---------------------------------------------------------------------
        private void OnSidePotPlayerBetChanged()
        {
            // Unbinds from the previous bet first, so typing in this row stops writing into a bet
            // that may now be shown by another row.
            if (_boundSidePotPlayerBet != null)
            {
                _editPlayerName.UnbindFromSource(_boundSidePotPlayerBet);
                _editBetSize.UnbindFromSource(_boundSidePotPlayerBet);
            }

            _boundSidePotPlayerBet = SidePotPlayerBet;

            if (_boundSidePotPlayerBet != null)
            {
                // The placeholder for an empty name is supplied by the bet itself.
                _editPlayerName.EmptyTextMessage = _boundSidePotPlayerBet.EmptyPlayerName;
                _editPlayerName.BindToSource("Text", _boundSidePotPlayerBet, "PlayerName");
                _editBetSize.BindToSource("Text", _boundSidePotPlayerBet, "BetSizeEditString");
            }

            // Rows without a bet stay in the layout but are hidden.
            Visible = SidePotPlayerBet != null;
        }

        //---------------------------------------------------------------------
        private void OnEditBetSizeFocusedChanged()
        {
            // Acts only when focus leaves, so the text is not rewritten while the user is still
            // typing.
            if (!_editBetSize.Focused)
            {
                _boundSidePotPlayerBet?.ReformatBetSizeString();
                // The reformatted string is written back explicitly; with no bound bet the text
                // becomes null.
                _editBetSize.Text = _boundSidePotPlayerBet?.BetSizeEditString;
            }
        }

        //---------------------------------------------------------------------
        private SidePotCalculatorModel _sidePotCalculatorModel;

        //---------------------------------------------------------------------
        private XTextEditView _editPlayerName;
        private XTextEditView _editBetSize;
        private XCustomButton _btnDelete;

        //---------------------------------------------------------------------
        private SidePotPlayerBet _boundSidePotPlayerBet;
    }
}
