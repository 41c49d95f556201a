/*
 * Shows the editable player list: a "Players"/"Bets" heading row above a vertical list of
 * SidePotPlayerItemView rows, followed by an add-player button. Each change to the model's
 * PlayersAndBets re-syncs the whole list. Rows are created lazily up to a fixed pool of 12 and
 * reused by index. Each row receives the bet at its index, or null so it hides. The add button row
 * is appended once, after the pool exists, so it always sits after the rows; its enabled state
 * follows the model's CanAddPlayer.
 */
using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models.Tools.SidePotCalculator;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.SidePotCalculator
{
    public class SidePotPlayersView : XTableLayoutView
    {
        //---------------------------------------------------------------------
        public SidePotPlayersView(SidePotCalculatorModel sidePotCalculatorModel)
        {
            _sidePotCalculatorModel = sidePotCalculatorModel;
            // This cached collection is the one whose CollectionChanged events drive the row sync.
            _modelPlayersAndBets = sidePotCalculatorModel.PlayersAndBets;

            _playerPotItemViews = new XLinearLayoutView();

            // Local helper that gives both headings the same bold font and padding.
            XTextView Heading(string heading) => new XTextView(heading)
            {
                BoldFont = true,
                Padding = new XThickness(12, 5, 5, 0)
            };

            XTableLayoutView viewHeadings = new XTableLayoutView();
            viewHeadings.SetCellView(0, 0, Heading("Players"));
            viewHeadings.SetCellView(0, 1, Heading("Bets"));
            viewHeadings.SetColumnWidths(new float[] { 1, 1 });

            SetCellView(0, 0, viewHeadings);
            SetCellView(1, 0, _playerPotItemViews);
            SetRowHeights(new float[] { -1, -2 });

            // Every add, remove or reset reruns the full sync; the event arguments are ignored.
            _modelPlayersAndBets.CollectionChanged += (s, e) => OnModelPlayersAndBetsCollectionChanged();

            // The first call builds all 12 rows and the button before any change has happened.
            OnModelPlayersAndBetsCollectionChanged();
        }

        //---------------------------------------------------------------------
        public bool EnableVerticalScrolling
        {
            get => _playerPotItemViews.VerticalScrolling;
            set => _playerPotItemViews.VerticalScrolling = value;
        }

        //---------------------------------------------------------------------
        private void OnModelPlayersAndBetsCollectionChanged()
        {
            // Fixed pool of 12 rows. For example, with 3 players rows 0–2 get bets and rows 3–11
            // get null and hide; entries past index 11 in the collection get no row.
            const int maxPlayerRows = 12;
            for (int row = 0; row < maxPlayerRows; row++)
            {
                SidePotPlayerBet sidePotPlayerBet = row < _modelPlayersAndBets.Count ? _modelPlayersAndBets[row] : null;

                SidePotPlayerItemView sidePotPlayerItemView;
                // Child index matches row index because the pool rows are added before the button
                // row, which lands at index 12, outside this loop's range.
                if (row < _playerPotItemViews.ChildViewCount)
                {
                    sidePotPlayerItemView = _playerPotItemViews.ChildViewAt(row) as SidePotPlayerItemView;
                }
                else
                {
                    sidePotPlayerItemView = new SidePotPlayerItemView(_sidePotCalculatorModel);
                    _playerPotItemViews.Add(sidePotPlayerItemView);
                }

                sidePotPlayerItemView.SidePotPlayerBet = sidePotPlayerBet;
            }

            // Only the first pass adds the button, after all 12 rows exist, so it ends up last.
            if (_btnAddPlayer == null)
            {
                AddButtonRow();
            }
        }

        //---------------------------------------------------------------------
        private void AddButtonRow()
        {
            _btnAddPlayer = new XCustomButton("");
            _btnAddPlayer.ImageSource = "ic_add_black_36dp.png";
            _btnAddPlayer.Padding = new XThickness(18, 3);
            _btnAddPlayer.Margins = new XThickness(5, 10, 5, 15);
            // The button's enabled state tracks the model's CanAddPlayer property.
            _btnAddPlayer.BindEnabledTo(_sidePotCalculatorModel, "CanAddPlayer");
            // AddPlayer changes the collection, which fires the sync above and reveals the next
            // pooled row.
            _btnAddPlayer.Click += (s, e) => _sidePotCalculatorModel.AddPlayer();

            XTableLayoutView viewButtonAddPlayerContainer = new XTableLayoutView();
            viewButtonAddPlayerContainer.WidthFillParent = true;
            viewButtonAddPlayerContainer.SetCellView(0, 0, _btnAddPlayer, XContentAlignment.MiddleCenter);

            _playerPotItemViews.Add(viewButtonAddPlayerContainer);
        }

        //---------------------------------------------------------------------
        private SidePotCalculatorModel _sidePotCalculatorModel;
        private XCollection<SidePotPlayerBet> _modelPlayersAndBets;

        //---------------------------------------------------------------------
        private XLinearLayoutView _playerPotItemViews;
        private XCustomButton _btnAddPlayer;
    }
}
