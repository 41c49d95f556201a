/*
 * Sidebar text component whose text is a sidebar-model property chosen by component type. The
 * property name is resolved once, and the handler is bound and run immediately, so the text is set
 * at construction.
 */
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components;

public class CustomSideComp : TextSideComp
{
    public readonly string TextPropertyName;
    private readonly SidebarModel _sidebarModel;


    [Preserve]
    public CustomSideComp(SidebarComponentType sidebarComponentType,
        XPagesViewModel controlsViewModel) :
        base(sidebarComponentType, controlsViewModel, "")
    {
        _sidebarModel = controlsViewModel.BlindsModel.SidebarModel;
        BorderAbove = true;
        TextPropertyName = SidebarModel.GetComponentTextPropertyName(sidebarComponentType);
        BindAndRunNow(_sidebarModel, TextPropertyName, OnCustomTextChanged);
    }

    void OnCustomTextChanged()
    {
        // A property value that is not a string becomes null here because of the as cast.
        Text = _sidebarModel.GetProperty(TextPropertyName) as string;
    }
}
