/*
 * A tab bar view that creates one AppNavBarButton per entry in AppNavConfig.CurrentNavBarButtons
 * and lays them out as a single row or a single column, depending on Orientation. Orientation is
 * bound to PopulateNavBar, which rebuilds the table. SelectedTab is bound to OnSelectedTabChanged,
 * which updates each button's selected state. A button click sets SelectedTab, and
 * SelectPreviousTab and SelectNextTab step through the button list from the selected button,
 * skipping entries whose TabSelection is None.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Main.NavBar
{
    public partial class AppNavBar : XTableLayoutView
    {
        /// <summary>
        /// Reads Horizontal until a value is set; assigning it re-lays out the buttons through the
        /// PopulateNavBar binding.
        /// </summary>
        public XOrientation Orientation
        {
            get => Get(XOrientation.Horizontal, nameof(Orientation));
            set => Set(value, nameof(Orientation));
        }

        /// <summary>
        /// Reads None until the constructor sets Home; assigning it updates each button's
        /// IsSelected through OnSelectedTabChanged.
        /// </summary>
        public AppNavBarTab SelectedTab
        {
            get => Get(AppNavBarTab.None, nameof(SelectedTab));
            set => Set(value, nameof(SelectedTab));
        }

        /// <summary>
        /// Assigned at the end of every constructor run, so it refers to the most recently created
        /// bar.
        /// </summary>
        public static AppNavBar Instance { get; private set; }

        /// <summary>
        /// InitButtons runs before the bindings and before SelectedTab is set to Home, so both
        /// bound handlers find _tabButtons already filled.
        /// </summary>
        public AppNavBar() : base("AppNavBar")
        {
            BackColor = AppNavBarButton.NormalBackgroundColor;
            ForeColor = AppNavBarButton.NormalTextColor;
            InitButtons();
            Bind(nameof(Orientation), PopulateNavBar);
            Bind(nameof(SelectedTab), OnSelectedTabChanged);

            SelectedTab = AppNavBarTab.Home;
            Instance = this;
        }

        /// <summary>
        /// Set once in InitButtons and used as the loop bound wherever the buttons are walked.
        /// </summary>
        private int _tabButtonsCount;
        private List<AppNavBarButton> _tabButtons;
        private XLib.Views.XView _titleSpacer;

        /// <summary>
        /// Walks backwards from the selected button to the nearest one with a tab. Example: with
        /// buttons [Home, None, Blinds] and Blinds selected, index 2 steps to 1, which is skipped
        /// as None, then to 0, which selects Home and returns true. It returns false if no button
        /// is selected or no earlier button has a tab.
        /// </summary>
        public bool SelectPreviousTab()
        {
            int index = _tabButtons.FindIndex(btn => btn.IsSelected);

            if (!XLog.Assert(index != -1, nameof(SelectPreviousTab), nameof(SelectPreviousTab)))
                return false;

            for (index--; index >= 0; index--)
            {
                if (_tabButtons[index].TabSelection != AppNavBarTab.None)
                {
                    SelectedTab = _tabButtons[index].TabSelection;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Forward mirror of SelectPreviousTab; it returns false when the selected button is the
        /// last one with a tab.
        /// </summary>
        public bool SelectNextTab()
        {
            int index = _tabButtons.FindIndex(btn => btn.IsSelected);

            if (!XLog.Assert(index != -1, nameof(SelectNextTab), nameof(SelectNextTab)))
                return false;

            for (index++; index < _tabButtonsCount; index++)
            {
                if (_tabButtons[index].TabSelection != AppNavBarTab.None)
                {
                    SelectedTab = _tabButtons[index].TabSelection;
                    return true;
                }
            }

            return false;
        }

        private void InitButtons()
        {
            // The spacer only fills row 0 in the vertical layout, above the buttons.
            _titleSpacer = Theme2.PageTitle("");
            _titleSpacer.BackColor = AppNavBarButton.NormalBackgroundColor;

            _tabButtons = new List<AppNavBarButton>();
            foreach (var btnInfo in AppNavConfig.CurrentNavBarButtons)
            {
                _tabButtons.Add(new AppNavBarButton(btnInfo, OnTabButtonClicked));
            }

            _tabButtonsCount = _tabButtons.Count;
        }

        /// <summary>
        /// Horizontal puts button i at row 0, column i. Vertical puts the spacer at row 0 and
        /// button i at row 1+i. Entries with no tab get a size of -2F instead of -1.
        /// </summary>
        private void PopulateNavBar()
        {
            SuspendLayout();

            var buttonPadding = new XThickness(10, 6);

            Clear();
            if (Orientation == XOrientation.Horizontal)
            {
                // On phones with more than seven buttons, the horizontal padding drops from 10 to
                // 6.
                if (XPlatform.UserInterfaceIdiom == XUserInterfaceIdiom.Phone
                    && _tabButtons.Count > 7)
                {
                    buttonPadding = new XThickness(6, 6);
                }

                for (int i = 0; i < _tabButtonsCount; i++)
                {
                    SetCellView(0, i, _tabButtons[i]);
                    _tabButtons[i].IsFirstButton = i == 0;
                    _tabButtons[i].Orientation = Orientation;
                    _tabButtons[i].Padding = buttonPadding;

                    SetColumnWidth(i, _tabButtons[i].TabSelection == AppNavBarTab.None ? -2F : -1);
                }

                SetRowHeight(0, -1);
            }
            else
            {
                // First tab is a mostly empty title bar.
                SetCellView(0, 0, _titleSpacer);
                SetRowHeight(0, -1);

                for (int i = 0; i < _tabButtonsCount; i++)
                {
                    SetCellView(1 + i, 0, _tabButtons[i]);
                    _tabButtons[i].IsFirstButton = i == 0;
                    _tabButtons[i].Orientation = Orientation;
                    _tabButtons[i].Padding = buttonPadding;

                    SetRowHeight(1 + i, _tabButtons[i].TabSelection == AppNavBarTab.None ? -2F : -1);
                }

                SetColumnWidth(0, -1);
            }

            ResumeLayout();
        }

        /// <summary>
        /// Clicks on entries with no tab are ignored. The button is marked selected before the
        /// yield, and SelectedTab is set after it.
        /// </summary>
        private async void OnTabButtonClicked(AppNavBarButton btn)
        {
            if (btn.TabSelection == AppNavBarTab.None)
                return;

            btn.IsSelected = true;

            // Allow time for the color change to take effect, so the user sees the color change
            // while the click is in progress.  Otherwise the color is left unchanged until the
            // selection below has been handled, which can look like a delay.
            await Task.Delay(1);

            this.SelectedTab = btn.TabSelection;
        }

        /// <summary>
        /// Every button whose TabSelection equals SelectedTab is marked selected, and all others
        /// are cleared.
        /// </summary>
        private void OnSelectedTabChanged()
        {
            foreach (var btn in _tabButtons)
            {
                btn.IsSelected = btn.TabSelection == SelectedTab;
            }
        }
    }
}
