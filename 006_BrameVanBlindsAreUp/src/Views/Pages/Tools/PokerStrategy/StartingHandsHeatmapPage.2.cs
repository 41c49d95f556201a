/*
 * Shows a page with the starting-hand heatmap above a controls panel holding two sliders. One
 * slider sets the players at the table (2 to 10) and the other sets the minimum win percentage (10
 * to 70 in steps of 5). Each slider change updates the label beside it and pushes the value into
 * the heatmap. The player count becomes an opponent count by subtracting one. The page's
 * write-only PlayerCount and MinWinPct properties are bound to the slider values through
 * BindToTarget.
 */
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.Tools.PokerStrategy.Parts;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.PokerStrategy
{
    public partial class StartingHandsHeatmapPage : XPageBaseView
    {
        public StartingHandsHeatmapPage(XPagesViewModel controlsViewModel) : base(nameof(StartingHandsHeatmapPage), controlsViewModel)
        {
            // These are set before CreateControlsView creates the sliders and their bindings.
            PlayerCount = 6;
            MinWinPct = 10;

            _heatmapView = new HeatmapView();
            _heatmapView.FillParent = true; 

            // The heatmap goes in the first row and the controls panel in the second.
            var tableLayoutView = new XTableLayoutView(2, 1);
            tableLayoutView.FillParent = true;
            tableLayoutView.SetCellView(0, 0, _heatmapView);
            tableLayoutView.SetCellView(1, 0, CreateControlsView());
            tableLayoutView.SetRowHeights(1, 1);

            ContentView = tableLayoutView;
        }

        public int PlayerCount { set { Set(value); } }
        public int MinWinPct { set { Set(value); } }

        private XView CreateControlsView()
        {
            var txtPlayers = new XTextView("Players:");
            txtPlayers.Padding = new XThickness(10, 5);

            _txtPlayerCount = new XTextView("");
            // Width for three characters is reserved, so the label keeps a steady width as its
            // value changes.
            _txtPlayerCount.MinimumContentWidth = XPlatform.MeasureText(Font, "999").Width;
            _txtPlayerCount.TextAlign = XContentAlignment.MiddleCenter;
            _txtPlayerCount.Padding = new XThickness(5, 3, 0, 3);

            _sliderPlayerCount = new XSliderView();
            _sliderPlayerCount.MinValue = 2;
            _sliderPlayerCount.MaxValue = 10;
            _sliderPlayerCount.IncrementValue = 1;
            _sliderPlayerCount.CurrentValue = 1;
            _sliderPlayerCount.FillParent = true;

            var txtMinWin = new XTextView("Min Win:");
            txtMinWin.Padding = new XThickness(10, 5);

            _txtMinWin = new XTextView("");
            _txtMinWin.MinimumContentWidth = XPlatform.MeasureText(Font, "999").Width;
            _txtMinWin.TextAlign = XContentAlignment.MiddleCenter;
            _txtMinWin.Padding = new XThickness(5, 3, 0, 3);

            _sliderMinWin = new XSliderView();
            // The lowest slider value of 10 matches the heatmap's default MinWinPct.
            _sliderMinWin.MinValue = 10;
            _sliderMinWin.MaxValue = 70;
            _sliderMinWin.IncrementValue = 5;
            _sliderMinWin.CurrentValue = 10;
            _sliderMinWin.FillParent = true;

            var tableLayoutView = new XTableLayoutView();
            tableLayoutView.SetCellView(0, 0, txtPlayers);
            tableLayoutView.SetCellView(0, 1, _txtPlayerCount);
            tableLayoutView.SetCellView(0, 2, _sliderPlayerCount);
            tableLayoutView.SetCellView(1, 0, txtMinWin);
            tableLayoutView.SetCellView(1, 1, _txtMinWin);
            tableLayoutView.SetCellView(1, 2, _sliderMinWin);
            tableLayoutView.SetCellView(2, 0, null);
            tableLayoutView.SetColumnWidths(-1, -1, -2);
            tableLayoutView.SetRowHeights(-1, -1, -2);

            // Each slider is bound to its label and the heatmap here, so the heatmap only updates
            // after this method has run.
            _sliderPlayerCount.Bind(nameof(_sliderPlayerCount.CurrentValue), () =>
            {
                _txtPlayerCount.Text = _sliderPlayerCount.CurrentValue.ToString();
                // The slider counts everyone at the table, but the heatmap expects opponents. For
                // example, 6 players gives 5 others, and the maximum of 10 gives 9, the highest
                // count the heatmap accepts.
                _heatmapView.OtherPlayerCount = _sliderPlayerCount.CurrentValue - 1;
            });

            _sliderMinWin.Bind(nameof(_sliderMinWin.CurrentValue), () =>
            {
                _txtMinWin.Text = _sliderMinWin.CurrentValue + "%";
                // A whole percentage is passed, for example 25. The heatmap divides it by 100
                // before comparing it with the odds.
                _heatmapView.MinWinPct = _sliderMinWin.CurrentValue;
            });

            // These bindings let the page's PlayerCount and MinWinPct properties drive the slider
            // values.
            BindToTarget(nameof(PlayerCount), _sliderPlayerCount, nameof(_sliderPlayerCount.CurrentValue));
            BindToTarget(nameof(MinWinPct), _sliderMinWin, nameof(_sliderMinWin.CurrentValue));

            return tableLayoutView;
        }
    }
}
