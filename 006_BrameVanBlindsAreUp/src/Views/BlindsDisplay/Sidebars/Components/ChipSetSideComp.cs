/*
 * Sidebar tile that holds a chip display view filling the whole component, linked to the blind
 * schedule. It sizes its line count from the chip count shown. Tapping it opens the chip set
 * editor and leaves full screen.
 */
using System;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Chips;
using XLib;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components;

public partial class ChipSetSideComp : SidebarComponent
{
    XChipsDisplayView _chipsDisplayView;

    [Preserve]
    public ChipSetSideComp(XPagesViewModel controlsViewModel)
    : base(SidebarComponentType.ChipSet, controlsViewModel)
    {
        BorderAbove = true;

        _chipsDisplayView = new XChipsDisplayView
        {
            FillParent = true,
            BlindSchedule = _blindsModel.BlindSchedule
        };
        Add(_chipsDisplayView);

        // Update runs once here for the initial size, and the binding runs it again whenever
        // ChipCount changes.
        Bind(_chipsDisplayView, nameof(XChipsDisplayView.ChipCount), Update);
        Update();
    }

    protected override void Update()
    {
        int chipCount = _chipsDisplayView.ChipCount;
        // Two lines per chip on top of a base of three, clamped to 3..7. For example, 0 chips
        // gives 3, 1 chip gives 5, and 2 or more chips give 7.
        int lineCount = Math.Max(3, Math.Min(7, 3 + (chipCount * 2)));
        LineCount = lineCount;
    }

    protected override bool OnComponentClicked()
    {
        base.OnComponentClicked();
        _controlsViewModel.NavigateTo(XPageViewType.ChipSetEditor);
        _blindsModel.FullScreen = false;
        return true;
    }
}
