/*
 * Tools menu: a scrolling two-column table of buttons above a bar holding one OK button. Clicks
 * arrive through OnUIEvent and are matched against the stored button fields, each one opening a
 * control view through the view model or going back. The Upgrade button's cell is filled or
 * emptied by UpdateUpgradeButton, which runs once at construction and again whenever CanRemoveAds
 * changes.
 */
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.ControlViews
{
	public partial class XToolSelectionView : XTableLayoutView
	{
		//--
		//	Construct and Initialize
		//

		public XToolSelectionView(XControlsViewModel controlsViewModel)
			: base("ToolSelectionView")
		{

			_controlsViewModel = controlsViewModel;

			FillParent = true;
			DefaultCellAlignment = XTableCellAlignment.CenterTop;
			Padding = new XThickness(0, 5, 0, 0);

			RowCount = 2;
			ColumnCount = 1;

			// Sizes come from the inherited FontSize: with FontSize 15 the header is 18, the
			// buttons 13.5, and the vertical padding truncates to 7.
			float headerFontSize = FontSize * 1.2f;
			float buttonFontSize = FontSize * 0.9f;
			int buttonYPadding = (int)(FontSize / 2);

			//--

			_buttonsTableLayout = new XTableLayoutView();
			_buttonsTableLayout.WidthFillParent = true;
			_buttonsTableLayout.DefaultCellAlignment = XTableCellAlignment.CenterTop;
			_buttonsTableLayout.ColumnCount = 2;

			int row = 0;

			//--
			_btnScheduleGenerator = new XCustomButton("Schedule\nGenerator", buttonFontSize);
			_btnScheduleGenerator.WidthFillParent = true;
			_btnScheduleGenerator.Padding = new XThickness(0, buttonYPadding);

			_btnPayoutCalculator = new XCustomButton("Prize Payout\nCalculator", buttonFontSize);
			_btnPayoutCalculator.WidthFillParent = true;
			_btnPayoutCalculator.Padding = new XThickness(0, buttonYPadding);

			_buttonsTableLayout.SetCellView(row, 0, _btnScheduleGenerator);
			_buttonsTableLayout.SetCellView(row, 1, _btnPayoutCalculator);
			// Columns are given equal widths, set again after the second row is filled.
			_buttonsTableLayout.SetAllColumnWidths(1);

			row++;

			//--
			_btnUpgrades = new XCustomButton("Upgrade", headerFontSize);
			_btnUpgrades.PaddingAll = 6;
			_btnUpgrades.Image = BlindsAreUp.App.NoAdsIcon;
			_btnUpgrades.ImageAlignment = XContentAlignment.CenterLeft;
			// Integer math truncates, so 20 pixels gives 30 and 15 gives 22; both image buttons
			// share this size so their icons match.
			int imageSize = _btnUpgrades.FontSizePixels * 3 / 2;
			_btnUpgrades.ImageSize = new System.Drawing.Size(imageSize, imageSize);

			_btnAbout = new XCustomButton("About\nBlinds Are Up!", buttonFontSize);
			_btnAbout.PaddingAll = 6;
			_btnAbout.Image = BlindsAreUp.App.AppIcon;
			_btnAbout.ImageAlignment = XContentAlignment.CenterLeft;
			_btnAbout.ImageSize = new System.Drawing.Size(imageSize, imageSize);

			//--
			_buttonsTableLayout.SetCellView(row, 0, _btnUpgrades);
			_buttonsTableLayout.SetCellView(row, 1, _btnAbout);
			_buttonsTableLayout.SetAllColumnWidths(1);

			// Kept so UpdateUpgradeButton can refill or clear column 0 of this row; the About
			// button in column 1 stays either way.
			_btnUpgradesRow = row;
			row++;

			XLinearLayoutView layoutButtons = new XLinearLayoutView();
			layoutButtons.Orientation = XOrientation.Vertical;
			layoutButtons.FillParent = true;
			layoutButtons.VerticalScrolling = true;

			layoutButtons.Add(_buttonsTableLayout);

			//--
			_buttonBar = new XCustomButtonBar();
			// Two empty slots come before OK, so OK lands in the third position of the bar.
			_buttonBar.AddEmptyButtonSpace();
			_buttonBar.AddEmptyButtonSpace();
			_btnOK = _buttonBar.AddButton("OK");

			SetCellView(0, 0, layoutButtons);
			// Row 0 holds the scrolling buttons and row 1 the bar, with row heights passed as -2.0
			// and -1.0.
			SetRowHeight(0, -2.0f);
			SetCellView(1, 0, _buttonBar);
			SetRowHeight(1, -1.0f);


			//--
			App.CanRemoveAds.Changed += (s, e) => UpdateUpgradeButton();
			UpdateUpgradeButton();

		}

		private void UpdateUpgradeButton()
		{
			SuspendLayout();

			// The button appears only when both flags are true; a false value on either one
			// empties the cell.
			if(App.CanShowAds.Value == true && App.CanRemoveAds.Value == true)
			{
				_buttonsTableLayout.SetCellView(_btnUpgradesRow, 0, _btnUpgrades);
			}
			else
			{
				_buttonsTableLayout.SetCellView(_btnUpgradesRow, 0, null);
			}

			ResumeLayout();
		}


		//
		//	UI Events
		//
		protected override void OnUIEvent(XViewUIEventArgs e)
		{
			// Only single clicks are handled here; other event types, and clicks from any other
			// view, go to the base class.
			if (e.EventType == XViewUIEventType.SingleClick)
			{
				if (e.OriginatingView == _btnScheduleGenerator)
				{
					// Tool pages get ToolSelection as the second argument, while Upgrades and
					// About are opened with the view type alone.
					_controlsViewModel.NavigateTo(XControlsViewType.ScheduleGenerator, XControlsViewType.ToolSelection);
				}
				else if (e.OriginatingView == _btnPayoutCalculator)
				{
					_controlsViewModel.NavigateTo(XControlsViewType.PrizePayoutCalculator, XControlsViewType.ToolSelection);
				}
				else if(e.OriginatingView == _btnUpgrades)
				{
					_controlsViewModel.NavigateTo(XControlsViewType.Upgrades);
				}
				else if(e.OriginatingView == _btnAbout)
				{
					_controlsViewModel.NavigateTo(XControlsViewType.About);
				}
				else if (e.OriginatingView == _btnOK)
				{
					_controlsViewModel.NavigateBack();
				}
				else
				{
					base.OnUIEvent(e);
				}
			}
			else
			{
				base.OnUIEvent(e);
			}
		}

	}
}
