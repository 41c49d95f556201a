/*
 * A page that shows the starting-hand heatmap above a block of controls. Two sliders, one for
 * total players and one for the minimum win percentage, each update a read-out label and push
 * their value into the HeatmapView through a binding handler. The write-only page properties
 * PlayerCount and MinWinPct are bound to those sliders by BindToTarget, so the page can set the
 * slider values from outside.
 */
#region Using Directives

using System.Drawing;

using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.Tools.PokerStrategy.Parts;
using XLib;
using XLib.Drawing;
using XLib.Views;

#endregion

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.PokerStrategy
{
  public partial class StartingHandsHeatmapPage : XPageBaseView
  {
    #region Constructors

    public StartingHandsHeatmapPage(XPagesViewModel controlsViewModel) : base(nameof(StartingHandsHeatmapPage), controlsViewModel)
    {
      PlayerCount = 6;
      MinWinPct = 10;

      _heatmapView = new HeatmapView();
      _heatmapView.FillParent = true;

      // Two rows and one column: the heatmap goes in row 0 and the controls in row 1.
      XTableLayoutView table = new XTableLayoutView(2, 1);
      table.FillParent = true;
      table.SetCellView(0, 0, _heatmapView);
      table.SetCellView(1, 0, CreateControlsView());
      table.SetRowHeights(1, 1);

      ContentView = table;
    }

    #endregion

    #region Properties

    public int PlayerCount
    {
      set { Set(value); }
    }

    public int MinWinPct
    {
      set { Set(value); }
    }

    #endregion

    #region Methods

    private XView CreateControlsView()
    {
      XTextView label1 = new XTextView("Players:");
      label1.Padding = new XThickness(10, 5);

      _txtPlayerCount = new XTextView("");
      // Both read-out labels are at least as wide as "999", so three-character values such as "10"
      // or "70%" do not shift the sliders.
      _txtPlayerCount.MinimumContentWidth = XPlatform.MeasureText(Font, "999").Width;
      _txtPlayerCount.TextAlign = XContentAlignment.MiddleCenter;
      _txtPlayerCount.Padding = new XThickness(5, 3, 0, 3);

      _sliderPlayerCount = new XSliderView();
      // The slider counts all players at the table, including the user, in a range of 2 to 10.
      _sliderPlayerCount.MinValue = 2;
      _sliderPlayerCount.MaxValue = 10;
      _sliderPlayerCount.IncrementValue = 1;
      _sliderPlayerCount.CurrentValue = 1;
      _sliderPlayerCount.FillParent = true;

      _sliderPlayerCount.Bind(nameof(XSliderView.CurrentValue), () =>
                                                                {
                                                                  _txtPlayerCount.Text = _sliderPlayerCount.CurrentValue.ToString();
                                                                  // The heatmap wants the number of opponents, so one
                                                                  // is subtracted: 10 players become 9 others, which
                                                                  // is the top of the heatmap's accepted range.
                                                                  _heatmapView.OtherPlayerCount = _sliderPlayerCount.CurrentValue - 1;
                                                                }, true);

      XTextView label2 = new XTextView("Min Win:");
      label2.Padding = new XThickness(10, 5);

      _txtMinWin = new XTextView("");
      _txtMinWin.MinimumContentWidth = XPlatform.MeasureText(Font, "999").Width;
      _txtMinWin.TextAlign = XContentAlignment.MiddleCenter;
      _txtMinWin.Padding = new XThickness(5, 3, 0, 3);

      _sliderMinWin = new XSliderView();
      // The percent range is 10 to 70 in steps of 5. The value passes to the heatmap as a whole
      // percent, which the heatmap divides by 100.
      _sliderMinWin.MinValue = (int)(0.10 * 100);
      _sliderMinWin.MaxValue = (int)(0.70 * 100);
      _sliderMinWin.IncrementValue = 5;
      _sliderMinWin.CurrentValue = (int)(0.10 * 100);
      _sliderMinWin.FillParent = true;

      _sliderMinWin.Bind(nameof(XSliderView.CurrentValue), () =>
                                                           {
                                                             _txtMinWin.Text = _sliderMinWin.CurrentValue + "%";
                                                             _heatmapView.MinWinPct = _sliderMinWin.CurrentValue;
                                                           }, true);

      XTableLayoutView textTable = new XTableLayoutView();
      textTable.SetCellView(0, 0, label1);
      textTable.SetCellView(0, 1, _txtPlayerCount);
      textTable.SetCellView(0, 2, _sliderPlayerCount);
      textTable.SetCellView(1, 0, label2);
      textTable.SetCellView(1, 1, _txtMinWin);
      textTable.SetCellView(1, 2, _sliderMinWin);
      textTable.SetCellView(2, 0, null);
      textTable.SetColumnWidths(-1, -1, -2);
      textTable.SetRowHeights(-1, -1, -2);

      // These bindings let the PlayerCount and MinWinPct setters drive the sliders, whose handlers
      // then update the labels and the heatmap.
      BindToTarget(nameof(PlayerCount), _sliderPlayerCount, nameof(XSliderView.CurrentValue));
      BindToTarget(nameof(MinWinPct), _sliderMinWin, nameof(XSliderView.CurrentValue));

      return textTable;
    }

    #endregion
  }
}
