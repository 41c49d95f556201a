/*
 * Edit panel for a custom sidebar component's text: a bordered, multi-line, word-wrapping editor
 * at least five default-font lines tall on a white background. StartEditing points the editor at
 * whichever model property is named for the given component type.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Models.Sidebar;
using XLib.Drawing;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Views.Pages.DisplaySettings.EditSidebarComponents;

public class EditCustomComponentView : XTableLayoutView
{
    private readonly SidebarModel _sidebarModel;
    private readonly XTextEditView _editText;

    public EditCustomComponentView(SidebarModel sidebarModel)
    {
        _sidebarModel = sidebarModel;

        _editText = new XTextEditView();
        _editText.WidthFillParent = true;
        _editText.SingleLine = false;
        _editText.WordWrap = true;
        _editText.MinimumContentHeight = XFont.DefaultFont.Height * 5;
        _editText.Padding = new XThickness(IsAndroid ? 6 : 0, 3);
        _editText.BordersAll = 1;

        MarginsAll = 9;
        BackColor = Color.White;
        WidthFillParent = true;

        SetCellView(0, 0, _editText);
    }

    public SidebarComponentType SidebarComponentType { get; private set; }

    public void StartEditing(SidebarComponentType sidebarComponentType)
    {
        // Drops any binding left from an earlier component before binding to the new one, so one
        // instance can be reused across component types.
        _editText.UnbindFromSource(_sidebarModel);
        _editText.BindToSource(nameof(_editText.Text), _sidebarModel, SidebarModel.GetComponentTextPropertyName(sidebarComponentType));
    }
}
