/*
 * Shows a two-row table in the sidebar: a translated title in row 0 and the blinds model's
 * time-to-next-break text in row 1. Update rewrites only row 1. It runs when the clock text
 * changes, when blinds are added, removed or edited, and when the schedule, level length, current
 * level or break state changes. Changing the title wording reruns UpdateLabel, while changes to
 * the break-message strings schedule UpdateDelayed. Clicking opens the blinds schedule and leaves
 * full screen.
 */
using System.ComponentModel;
using BrameVan.BlindsAreUp.Features.Language;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{
    public class TimeToNextBreakSideComp : SidebarComponent
    {
        XAutoSizeTextTable _timeToBreakTable;

        [Preserve]
        public TimeToNextBreakSideComp(XPagesViewModel controlsViewModel)
            : base(SidebarComponentType.TimeToNextBreak, controlsViewModel)
        {
            _blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
            _timeToBreakTable = new XAutoSizeTextTable("_timeToBreakTable");


            UpdateLabel();
            Add(_timeToBreakTable);
            // Three lines of height hold the two rows: UpdateLabel fills row 0 and Update fills
            // row 1.
            LineCount = 3;
            BorderAbove = true;

            _blindsModel.CurrentTimeTextChanged += Update;
            _blindsModel.BlindAddedRemovedEvent += (s, e) => Update();
            _blindsModel.BlindUpdatedEvent += (s, e) => Update();
            // Fills row 1 once before any event arrives.
            Update();

            Bind(LangStrings.Instance, "sidebar_next_break_title", UpdateLabel);
            // These strings build the time text in row 1, not the title, so they refresh through
            // UpdateDelayed rather than UpdateLabel.
            Bind(LangStrings.Instance, "sidebar_next_break_no_breaks", UpdateDelayed);
            Bind(LangStrings.Instance, "sidebar_next_break_no_more_breaks", UpdateDelayed);
            Bind(LangStrings.Instance, "sidebar_next_break_within_n_seconds", UpdateDelayed);
            Bind(LangStrings.Instance, "sidebar_next_break_within_1_minute", UpdateDelayed);
            Bind(LangStrings.Instance, "sidebar_next_break_in_1_minute", UpdateDelayed);
            Bind(LangStrings.Instance, "sidebar_next_break_in_n_minutes", UpdateDelayed);
        }

        private void _blindsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch ( e.PropertyName )
            {
                // Only these properties can move the next break, so changes to other properties
                // are ignored.
                case "#BlindSchedule":
                case "LevelMinutes":
                case "CurrentLevel":
                case "IsOnBreak":
                    Update();
                    break;
            }
        }

        void UpdateLabel()
        {
            _timeToBreakTable.SetCellText(0, 0, Lang.GetString(LangStringId.sidebar_next_break_title), XContentAlignment.MiddleCenter, false);
        }

        protected override void Update()
        {
            _timeToBreakTable.SetCellText(1, 0, _blindsModel.GetTimeToNextBreakString(), XContentAlignment.MiddleCenter, true);
        }

        protected override void OnMaxFontSizeChanged()
        {
            // Passes the component's font cap to the table so both rows scale within it.
            _timeToBreakTable.MaxFontSize = MaxFontSize;
        }

        protected override bool OnComponentClicked()
        {
            base.OnComponentClicked();
            _controlsViewModel.NavigateTo(XPageViewType.BlindsSchedule);
            _blindsModel.FullScreen = false;
            return true;
        }
    }
}
