/*
 * Swaps one sidebar cell between a call-the-clock button and a clock panel, following the model's
 * ShowClock property. The panel holds the countdown text, a stop button and a config button. The
 * constructor builds both views first, then applies theme colors and shows the button. After that,
 * a binding on ShowClock switches the cell contents and the component's LineCount on the UI
 * thread, inside a suspended sidebar layout. The panel is rearranged for landscape or portrait
 * when it is shown, and when the component is resized while the clock is visible.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Features.Language;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;
using static BrameVan.BlindsAreUp.Features.Language.LangStringId;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{

    /// <summary>
    ///     A sidebar component that shows a call-the-clock button and countdown timer.
    /// </summary>
    public class CallTheClockSideComp : SidebarComponent
    {
        /// <summary>
        /// Shared source of the clock state, countdown text, background color and the click actions
        /// for the call and stop buttons.
        /// </summary>
        private readonly CallTheClockModel _model;

        // Button cell content
        private XAutoSizeTextView _txtButton;

        // Clock cell content
        private XTableLayoutView _clockLayout;
        private XAutoSizeTextView _txtTime;
        private XAutoSizeTextView _btnStop;
        private XAutoSizeTextView _btnConfig;

        #region Initialization and Disposal

        [Preserve]
        public CallTheClockSideComp(XPagesViewModel controlsViewModel) :
            base(SidebarComponentType.CallTheClock, controlsViewModel)
        {
            _model = controlsViewModel.BlindsModel.SidebarModel.CallTheClockModel;
            BorderAbove = true;
            CreateTextButton();
            CreateClockLayout();
            // Must come after both Create calls, because it sets colors on all four views and
            // those fields are still null before then.
            OnThemeColorsChanged();
            // -1 pairs with the button view; OnShowClockChanged switches between this value and 8.
            LineCount = -1; // Always occupies entire cell
            // The component starts in button mode, whatever ShowClock holds at this point.
            ShowButton();

            // Bind to model property that shows or hides the clock
            Bind(_model, nameof(_model.ShowClock), OnShowClockChanged);
        }

        // Create view to put in Button cell
        void CreateTextButton()
        {
            _txtButton = NewButton(sidebar_call_the_clock_title, true, _model.OnCallTheClockClicked);
        }

        // Create layout to put in Clock cell
        void CreateClockLayout()
        {
            _txtTime = new XAutoSizeTextView();
            _txtTime.Font.Bold = true;
            _txtTime.Margins = new XThickness(6, 0);
            // The countdown text is bound to the model and is not set here directly.
            _txtTime.BindToSource(nameof(_txtTime.Text), _model, nameof(_model.CountdownTimerText));

            _btnStop = NewButton(sidebar_call_the_clock_close, false, _model.OnStopClicked);
            _btnConfig = NewButton(sidebar_call_the_clock_config, false, OnConfigClicked);

            _clockLayout = new XTableLayoutView();
            _clockLayout.BindToSource(nameof(_clockLayout.BackColor), _model, nameof(_model.ClockBackgroundColor));

            UpdateClockLayout();
        }

        XAutoSizeTextView NewButton(LangStringId text, bool smaller, Action onClick)
        {
            var txtButton = new XAutoSizeTextView();
            txtButton.BindTextTo(LangStrings.Instance, text.ToString());
            txtButton.Click += (s, e) => onClick();
            // Only the main call button passes smaller = true and gets 6; stop and config get 3.
            // The same value sets margin, padding and corner radius, so a value of 6 gives a
            // margin of 6, padding of 6 and a radius of 6.
            var padding = smaller ? 6 : 3;
            txtButton.MarginsAll = padding;
            txtButton.BordersAll = 1;
            txtButton.PaddingAll = padding;
            txtButton.BorderCornerRadius = padding;
            return txtButton;
        }

        #endregion

        #region Menu Events

        private void OnConfigClicked()
        {
            // Leaves full screen before navigating to the alarm settings page, and blocks until
            // the UI thread has done both.
            RunOnUIThreadAndWait(() =>
            {
                _controlsViewModel.BlindsModel.FullScreen = false;
                _controlsViewModel.NavigateTo(XPageViewType.AlarmSettings);
            });
        }

        #endregion

        #region Background Color, Theming, Lay Out Children

        // Arrange children for orientation
        void UpdateClockLayout()
        {
            _clockLayout.SuspendLayout();
            // Clearing first drops the old cell placements, so switching orientation does not
            // leave views in cells from the previous arrangement.
            _clockLayout.Clear();
            _clockLayout.SetCellView(0, 0, _txtTime);
            // In landscape, the time spans two equal columns on top, with stop and config side by
            // side in a second row; rows are sized 3 and 2. In portrait, the three views stack in
            // rows sized 2, 1 and 1.
            if (this.ViewRect.IsLandscape())
            {
                _clockLayout.SetCellView(1, 0, _btnStop);
                _clockLayout.SetCellView(1, 1, _btnConfig);
                _clockLayout.SetColSpan(_txtTime, 2);
                _clockLayout.SetAllColumnWidths(1);
                _clockLayout.SetRowHeights(3, 2);
            }
            else
            {
                _clockLayout.SetCellView(1, 0, _btnStop);
                _clockLayout.SetCellView(2, 0, _btnConfig);
                _clockLayout.SetRowHeights(2, 1, 1);
            }
            _clockLayout.ResumeLayout();
        }

        public override void OnSizeChanged()
        {
            // Re-layout the contents if displaying clock to reposition in cell
            if (SidebarPosition != SidebarPosition.None && _model.ShowClock)
                UpdateClockLayout();
            base.OnSizeChanged();
        }

        // Respond to click on button cell
        protected override bool OnComponentClicked()
        {
            return true;
        }

        // Theme has changed
        public override void OnThemeColorsChanged()
        {
            base.OnThemeColorsChanged();
            _txtButton.ForeColor = Theme.BlindsDisplayLabelColor;
            _txtButton.BackColor = Theme.MessageBackColor;
            _txtButton.BorderColor = Theme.BlindsDisplayLabelColor;

            // Fixed white rather than a theme color, because the clock's background comes from the
            // model binding, not the theme.
            _txtTime.ForeColor = Color.White;

            _btnStop.ForeColor = Theme.BlindsDisplayLabelColor;
            _btnStop.BackColor = Theme.BlindsDisplayBackColor;
            _btnStop.BorderColor = Theme.BlindsDisplayLabelColor;
            _btnStop.BoldFont = true;

            _btnConfig.ForeColor = Theme.BlindsDisplayLabelColor;
            _btnConfig.BackColor = Theme.MessageBackColor;
            _btnConfig.BorderColor = Theme.BlindsDisplayLabelColor;
        }

        #endregion

        #region Component needs to show clock again

        // Model property changed: clock visible yes/no
        void OnShowClockChanged()
        {
            // The view changes are posted to the UI thread, whichever thread raised the model
            // change.
            PostToUIThread(() =>
            {
                if (_model.ShowClock)
                {
                    // LineCount is set before UpdateSidebarComponentsNow so the sidebar sizes the
                    // component for the new mode. The cell swap happens inside the same suspended
                    // layout.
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

        // Display the countdown clock (clock + buttons)
        void ShowClock()
        {
            // The layout is refreshed before insertion because size changes made while the button
            // was shown did not rearrange the panel.
            UpdateClockLayout();
            SetCellView(0, 0, _clockLayout);
        }

        // Display the call-the-clock button
        void ShowButton()
        {
            SetCellView(0, 0, _txtButton);
        }

        #endregion
    }
}
