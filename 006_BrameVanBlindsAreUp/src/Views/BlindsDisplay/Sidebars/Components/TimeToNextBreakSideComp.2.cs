/*
 * Shows a fixed "Time to Next Break" heading above a value row filled from the blinds model. The
 * heading is written once in the constructor, and Update rewrites only the value row. Update is
 * called directly rather than delayed: on clock text changes, on blinds being added, removed or
 * updated, and on selected blinds-model properties. LineCount stays at 3, and a click opens the
 * blinds schedule page.
 */
using XLib;
using XLib.Views;
using XLib.Drawing;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Models;

//============================================================ 

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{
    //============================================================ 

    public class TimeToNextBreakSideComp : SidebarComponent
    {
        //--------------------------------------------------------
        // TimeToNextBreakSideComp
        //--------------------------------------------------------
        public TimeToNextBreakSideComp(XPagesViewModel controlsViewModel)
            : base(SidebarComponentType.TimeToNextBreak, controlsViewModel)
        {
            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;

            //-------------------------
            // _timeToBreakTable

            _timeToBreakTable = new XAutoSizeTextTable("_timeToBreakTable");
            // The heading sits in row 0 and is written only here; Update never touches it.
            _timeToBreakTable.SetCellText(0, 0, "Time to Next Break", XContentAlignment.MiddleCenter, false);
            Add(_timeToBreakTable);

            //-------------------------

            LineCount = 3;

            BorderAbove = true;

            //-------------------------

            _blindsModel.CurrentTimeTextChanged += Update;
            // These handlers ignore their arguments and call Update immediately rather than
            // through UpdateDelayed.
            _blindsModel.BlindAddedRemovedEvent += (s, e) => Update();
            _blindsModel.BlindUpdatedEvent += (s, e) => Update();

            Update();
        }

        #region Events
        //--------------------------------------------------------
        // _blindsModel_PropertyChanged
        //--------------------------------------------------------
        private void _blindsModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The schedule case matches the property name with a "#" prefix, so a plain
                // "BlindSchedule" notification does not match it.
                case "#" + nameof(_blindsModel.BlindSchedule):
                case nameof(_blindsModel.LevelMinutes):
                case nameof(_blindsModel.CurrentLevel):
                case nameof(_blindsModel.IsOnBreak):
                    Update();
                    break;
            }
        }
        #endregion

        //--------------------------------------------------------
        // Update
        //--------------------------------------------------------
        protected override void Update()
        {
            // Row 1 holds the value, flagged true as value cells are elsewhere in these
            // components.
            _timeToBreakTable.SetCellText(1, 0, _blindsModel.GetTimeToNextBreakString(), XContentAlignment.MiddleCenter, true);
        }

        //--------------------------------------------------------
        // OnMaxFontSizeChanged
        //--------------------------------------------------------

        protected override void OnMaxFontSizeChanged()
        {
            // Forwards the component's font cap to the table.
            _timeToBreakTable.MaxFontSize = MaxFontSize;
        }

        //--------------------------------------------------------
        // OnComponentClicked
        //--------------------------------------------------------
        protected override bool OnComponentClicked()
        {
            base.OnComponentClicked();

            // Navigation happens on every click, so this method always returns true.
            _controlsViewModel.NavigateTo(XPageViewType.BlindsSchedule, canGoForward: true);
            _blindsModel.FullScreen = false;
            return true;
        }

        #region Fields
        private XAutoSizeTextTable _timeToBreakTable;
        #endregion
    }

    //============================================================ 
}
