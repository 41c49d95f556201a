/*
 * Builds a page that stacks the heatmap above a control panel, with the two rows at equal height.
 * Each of the two control rows has a label, a value display and a slider. A slider change updates
 * the value text and passes the setting to the heatmap. The same handler also runs once at setup
 * so the view starts in sync. The page's PlayerCount and MinWinPct properties are bound to the
 * sliders' CurrentValue.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Views.Pages.Tools.PokerStrategy.Parts;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;
using XPokerRef;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.PokerStrategy;

public partial class StartingHandsHeatmapPage : XPageBaseView
{
	private HeatmapView _heatmapView;
	private XTextView _txtPlayerCount;
	private XSliderView _sliderPlayerCount;
	private XTextView _txtMinWin;
	private XSliderView _sliderMinWin;

	public StartingHandsHeatmapPage(XPageViewType pageType, XPagesViewModel pagesViewModel) : base(pageType, pagesViewModel)
	{
		// These defaults are set before the controls are created. The BindToTarget calls in
		// CreateControlsView link them to the sliders afterwards.
		PlayerCount = 6;
		MinWinPct = 10;

		_heatmapView = new HeatmapView();
		_heatmapView.FillParent = true;

		XTableLayoutView tableLayoutView = new XTableLayoutView(2, 1);
		tableLayoutView.FillParent = true;
		tableLayoutView.SetCellView(0, 0, _heatmapView);
		tableLayoutView.SetCellView(1, 0, CreateControlsView());
		tableLayoutView.SetRowHeights(1.0f, 1.0f);

		ContentView = tableLayoutView;
	}

	public int PlayerCount
	{
		get => Get<int>();
		set => Set(value);
	}

	public int MinWinPct
	{
		get => Get<int>();
		set => Set(value);
	}

	private XView CreateControlsView()
	{
		XTextView txtPlayers = new XTextView("Players:");
		txtPlayers.Padding = new XThickness(10, 5);

		_txtPlayerCount = new XTextView("");
		// Width for "999" is reserved so the layout does not shift as the displayed value changes
		// length.
		_txtPlayerCount.MinimumContentWidth = XPlatform.MeasureText(Font, "999", UnconstrainedSize.Width, true).Width;
		_txtPlayerCount.TextAlign = XContentAlignment.MiddleCenter;
		_txtPlayerCount.Padding = new XThickness(5, 3, 0, 3);

		_sliderPlayerCount = new XSliderView();
		// The slider counts every player at the table. The handler subtracts one, giving 1 to 9
		// opponents, which matches the range HeatmapView clamps to.
		_sliderPlayerCount.MinValue = 2;
		_sliderPlayerCount.MaxValue = 10;
		_sliderPlayerCount.IncrementValue = 1;
		_sliderPlayerCount.CurrentValue = 1;
		_sliderPlayerCount.FillParent = true;

		XTextView txtMinWin = new XTextView("Min Win:");
		txtMinWin.Padding = new XThickness(10, 5);

		_txtMinWin = new XTextView("");
		_txtMinWin.MinimumContentWidth = XPlatform.MeasureText(Font, "999", UnconstrainedSize.Width, true).Width;
		_txtMinWin.TextAlign = XContentAlignment.MiddleCenter;
		_txtMinWin.Padding = new XThickness(5, 3, 0, 3);

		_sliderMinWin = new XSliderView();
		// The value is a whole percent from 10 to 70 in steps of 5. HeatmapView divides it by 100
		// before comparing it with the odds.
		_sliderMinWin.MinValue = 10;
		_sliderMinWin.MaxValue = 70;
		_sliderMinWin.IncrementValue = 5;
		_sliderMinWin.CurrentValue = 10;
		_sliderMinWin.FillParent = true;

		XTableLayoutView table = new XTableLayoutView();
		table.SetCellView(0, 0, txtPlayers);
		table.SetCellView(0, 1, _txtPlayerCount);
		table.SetCellView(0, 2, _sliderPlayerCount);
		table.SetCellView(1, 0, txtMinWin);
		table.SetCellView(1, 1, _txtMinWin);
		table.SetCellView(1, 2, _sliderMinWin);
		table.SetCellView(2, 0, null);
		table.SetColumnWidths(-1, -1, -2);
		table.SetRowHeights(-1, -1, -2);

		// BindAndRunNow runs the handler immediately and then again on each CurrentValue change,
		// so the label and the heatmap reflect the slider from the start.
		_sliderPlayerCount.BindAndRunNow(nameof(XSliderView.CurrentValue), () =>
		{
			_txtPlayerCount.Text = _sliderPlayerCount.CurrentValue.ToString();
			_heatmapView.OtherPlayerCount = _sliderPlayerCount.CurrentValue - 1;
		});

		_sliderMinWin.BindAndRunNow(nameof(XSliderView.CurrentValue), () =>
		{
			_txtMinWin.Text = $"{_sliderMinWin.CurrentValue}%";
			_heatmapView.MinWinPct = _sliderMinWin.CurrentValue;
		});

		// These calls link the page's PlayerCount and MinWinPct properties to the matching
		// slider's CurrentValue.
		BindToTarget(nameof(PlayerCount), _sliderPlayerCount, nameof(XSliderView.CurrentValue));
		BindToTarget(nameof(MinWinPct), _sliderMinWin, nameof(XSliderView.CurrentValue));

		return table;
	}
}
