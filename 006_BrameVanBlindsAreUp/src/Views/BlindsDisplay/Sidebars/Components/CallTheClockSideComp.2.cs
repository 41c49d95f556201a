/*
 * Sidebar component that switches between a single "Call the Clock!" button and a clock panel,
 * which shows the countdown text above Close and Config buttons, following the model's ShowClock
 * property. The constructor builds both sets of views once, colours them, and starts in button
 * mode. Each later ShowClock change swaps the component's only cell on the UI thread and makes the
 * parent sidebar lay out its components again. The clock panel's arrangement depends on whether
 * the view is landscape, and it is rebuilt on size changes while the clock is showing.
 */
using Gartario.Common.Models;
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{
	/// <summary>
	/// Shows a "Call the Clock!" button. When the clock is called, shows the countdown time
	/// with Close and Config buttons underneath.
	/// </summary>
	public partial class CallTheClockSideComp : SidebarComponent
	{
		public CallTheClockSideComp(XPagesViewModel controlsViewModel) : 
			base(SidebarComponentType.CallTheClock, controlsViewModel)
		{
			_model = controlsViewModel.BlindsModel.SidebarModel.CallTheClockModel;

			BorderAbove = true;
			CreateTextButton();
			CreateClockLayout();
			// Must come after both Create calls, because it sets colours on _txtButton, _txtTime,
			// _btnStop and _btnConfig, which are null until those calls have run.
			OnThemeColorsChanged();

			// Button mode always pairs LineCount -1 with ShowButton, matching the else branch of
			// OnShowClockChanged.
			LineCount = -1;
			ShowButton();

			Bind(_model, nameof(_model.ShowClock), OnShowClockChanged, false);
		}

		private void CreateTextButton()
		{
			_txtButton = NewButton("Call the Clock!", true, _model.OnCallTheClockClicked);
		}

		private void CreateClockLayout()
		{
			_txtTime = new XAutoSizeTextView();
			_txtTime.Font.Bold = true;
			_txtTime.Margins = new XThickness(6, 0);
			// The countdown text follows the model through this binding, so nothing in this class
			// sets it directly.
			_txtTime.BindToSource(nameof(XAutoSizeTextView.Text), _model, nameof(CallTheClockModel.CountdownTimerText));

			_btnStop = NewButton("Close", false, _model.OnStopClicked);
			_btnConfig = NewButton("Config", false, OnConfigClicked);

			_clockLayout = new XTableLayoutView();
			_clockLayout.BindToSource(nameof(BackColor), _model, nameof(CallTheClockModel.ClockBackgroundColor));

			UpdateClockLayout();
		}

		/// <summary>
		/// Large buttons get 6 for margin, padding and corner radius, and small ones get 3. The
		/// click handler simply calls the given action.
		/// </summary>
		private XAutoSizeTextView NewButton(string text, bool large, Action onClick)
		{
			var btn = new XAutoSizeTextView(text);
			btn.Click += (s, e) => onClick();

			int margin = large ? 6 : 3;

			btn.MarginsAll = margin;
			btn.BordersAll = 1;
			btn.PaddingAll = margin;
			btn.BorderCornerRadius = margin;

			return btn;
		}

		private void OnConfigClicked()
		{
			// Leaves full-screen mode before navigating, so the AlarmSettings page is opened
			// outside full screen.
			RunOnUIThreadAndWait(()=>
			{
				_controlsViewModel.BlindsModel.FullScreen = false;

				_controlsViewModel.NavigateTo(XPageViewType.AlarmSettings, true);
			});
		}

		private void UpdateClockLayout()
		{
			_clockLayout.SuspendLayout();
			// Clearing first stops cells from an earlier orientation being left behind when the
			// layout is rebuilt after a resize.
			_clockLayout.Clear();

			_clockLayout.SetCellView(0, 0, _txtTime);

			// Landscape uses two rows: the time spans both columns and the rows are weighted 3:2.
			// Portrait stacks three rows weighted 2:1:1, so the time takes half the height.
			if (ExtensionMethods.IsLandscape(ViewRect))
			{
				// Put two buttons on the second row next to each other.
				// Set time widget to a count such that the two buttons are about 2x the height
				_clockLayout.SetCellView(1, 0, _btnStop);
				_clockLayout.SetCellView(1, 1, _btnConfig);
				_clockLayout.SetColSpan(_txtTime, 2);
				_clockLayout.SetAllColumnWidths(1);
				_clockLayout.SetRowHeights(new float[] { 3, 2 });
			}
			else
			{
				_clockLayout.SetCellView(1, 0, _btnStop);
				_clockLayout.SetCellView(2, 0, _btnConfig);
				_clockLayout.SetRowHeights(new float[] { 2, 1, 1 });
			}

			_clockLayout.ResumeLayout();
		}

		public override void OnSizeChanged()
		{
			// The layout is rebuilt only while the component sits in a sidebar with the clock
			// showing, because in button mode the clock panel isn't displayed.
			if (SidebarPosition != SidebarPosition.None && _model.ShowClock)
			{
				UpdateClockLayout();
			}

			base.OnSizeChanged();
		}

		protected override bool OnComponentClicked()
		{
			// Always handle the click so the settings page doesn't open
			return true;
		}

		public override void OnThemeColorsChanged()
		{
			base.OnThemeColorsChanged();

			_txtButton.ForeColor = Theme.BlindsDisplayLabelColor;
			_txtButton.BackColor = Theme.MessageBackColor;
			_txtButton.BorderColor = Theme.BlindsDisplayLabelColor;

			// The time text is always white whatever the theme, and its background comes from the
			// ClockBackgroundColor binding.
			_txtTime.ForeColor = Color.White;
			
			_btnStop.ForeColor = Theme.BlindsDisplayLabelColor;
			_btnStop.BackColor = Theme.BlindsDisplayBackColor;
			_btnStop.BorderColor = Theme.BlindsDisplayLabelColor;
			_btnStop.BoldFont = true;

			_btnConfig.ForeColor = Theme.BlindsDisplayLabelColor;
			_btnConfig.BackColor = Theme.MessageBackColor;
			_btnConfig.BorderColor = Theme.BlindsDisplayLabelColor;
		}

		private void OnShowClockChanged()
		{
			// LineCount is changed before the parent sidebar updates its components, and the cell
			// is swapped while the sidebar's layout is suspended, so the new size and content are
			// laid out together.
			PostToUIThread(()=>
			{
				if (_model.ShowClock)
				{
					LineCount = 8;
					ParentSidebar?.SuspendLayout();
					ParentSidebar?.UpdateSidebarComponentsNow();
					ShowClock();
					ParentSidebar?.ResumeLayout();
				}
				else
				{
					LineCount = -1;
					ParentSidebar?.SuspendLayout();
					ParentSidebar?.UpdateSidebarComponentsNow();
					ShowButton();
					ParentSidebar?.ResumeLayout();
				}
			});				
		}

		private void ShowClock()
		{
			UpdateClockLayout();
			SetCellView(0, 0, _clockLayout);
		}

		private void ShowButton()
		{
			SetCellView(0, 0, _txtButton);
		}
	}
}
