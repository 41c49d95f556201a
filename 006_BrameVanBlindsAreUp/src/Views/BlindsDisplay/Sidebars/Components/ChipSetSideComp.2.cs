/*
 * Shows a chips display view that fills the component and uses the blinds model's schedule, and
 * sets the component's line count from how many chips that view shows. Update runs once in the
 * constructor and again whenever ChipCount changes, through the binding. A click opens the chip
 * set editor and clears full screen.
 */
using System;
using System.Linq;

using XLib.Views;

using XPoker.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars;
using BrameVan.BlindsAreUp.Views.Chips;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{
    public partial class ChipSetSideComp : SidebarComponent
    {
        public ChipSetSideComp(XPagesViewModel controlsViewModel)
            : base(SidebarComponentType.ChipSet, controlsViewModel)
        {
            BorderAbove = true;

            _chipsDisplayView = new XChipsDisplayView();
            _chipsDisplayView.FillParent = true;
            _chipsDisplayView.BlindSchedule = _blindsModel.BlindSchedule;
            Add(_chipsDisplayView);

            // Re-runs Update whenever the chips view's ChipCount changes.
            Bind(_chipsDisplayView, "ChipCount", () => Update(), false);
            // Runs Update once so LineCount matches the starting chip count.
            Update();
        }

        protected override void Update()
        {
            int chipCount = _chipsDisplayView.ChipCount;
            // Two lines per chip plus three, clamped to 3..7: 0 chips gives 3, 2 gives 7, and 3
            // gives 9, cut to 7.
            int lineCount = Math.Max(3, Math.Min(7, 3 + chipCount * 2));

            // Determine number of lines to show.
            LineCount = lineCount;
        }

        protected override bool OnComponentClicked()
        {
            base.OnComponentClicked();

            _controlsViewModel.NavigateTo(XPageViewType.ChipSetEditor, true);
            _blindsModel.FullScreen = false;

            return true;
        }
    }
}
