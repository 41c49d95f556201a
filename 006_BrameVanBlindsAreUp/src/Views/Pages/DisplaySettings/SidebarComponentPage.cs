/*
 * Page for editing one sidebar component, chosen by the SidebarComponentType page parameter each
 * time the page appears. The top of the page is a fixed table of Off, Left and Right radio buttons
 * for the component's position. Below it, SetComponentView swaps in the component's edit view and
 * rebinds the radio group to that component's position property in the model. Only custom
 * components have an editor, through a single reused EditCustomComponentView; other types are
 * logged and titled as unsupported.
 */
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.DisplaySettings.EditSidebarComponents;
using XLib;
using XLib.Drawing;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Views.Pages.DisplaySettings;

public class SidebarComponentPage : BaseNavPage
{
	private readonly XLinearLayoutView _pageLayout;
    private SidebarComponentType _currentSidebarComponentType;
    private XView _currentComponentView;
    private EditCustomComponentView _editCustomComponentView;

    private XView _sidebarPositionLabel;
    private XRadioButtonGroup _sidebarPositionOptionsGroup;

    public SidebarComponentPage(XPageViewType viewType, XPagesViewModel viewModel)
        : base(viewType, viewModel)
    {
        Title = "Sidebar Component";

        _pageLayout = new XLinearLayoutView();
        _pageLayout.VerticalScrolling = true;

        AddSidebarPosition();

        ContentView  = _pageLayout;
    }

    SidebarModel SidebarModel => ControlsViewModel.BlindsModel.SidebarModel;

    public override void OnAppearing()
    {
        base.OnAppearing();

        // Clears whatever component was shown last time before choosing the new one, so an
        // unsupported type leaves no stale editor or binding behind.
        if (PageParams != null && PageParams.TryGetValue("SidebarComponentType", out var p) && p is SidebarComponentType sidebarComponentType)
        {
            SetComponentView(SidebarComponentType.None, null);

            if (SidebarModel.IsCustomSidebarComponent(sidebarComponentType))
            {
                ShowCustomComponent(sidebarComponentType);
                return;
            }

            XLog.InternalError($"Unsupported sidebar component type '{sidebarComponentType}'");
            Title = $"Sidebar Component - Unsupported '{sidebarComponentType}'";
        }
    }

    /// <summary>
    /// Builds a two-row table: row 0 holds an empty cell then the Off, Left and Right headings, and
    /// row 1 holds the component title label then one radio button per option.
    /// </summary>
    private void AddSidebarPosition()
    {
        XView NewLabel()
        {
            var label = Theme2.Text(null);
            label.BoldFont = true;
            label.TextAlign = XContentAlignment.MiddleLeft;
            label.Padding = new XThickness(18, 6);
            label.MarginsAll = 0;
            label.BordersAll = 1;
            label.BorderColor = Theme.LightBorderColor;
            return label;
        }
        
        var layout = new XTableLayoutView();
        layout.DefaultCellAlignment = XContentAlignment.Fill;
        layout.MarginsAll = 9;

        layout.SetCellView(0, 0, null);
        layout.SetCellView(0, 1, NewSidebarPositionOptionButton("Off"));
        layout.SetCellView(0, 2, NewSidebarPositionOptionButton("Left"));
        layout.SetCellView(0, 3, NewSidebarPositionOptionButton("Right"));
        layout.SetColumnWidths(new float[] { -2, -1, -1, -1 });

        // The converter maps the group's checked index to a SidebarPosition value; the buttons are
        // added below in the order Off, Left, Right.
        _sidebarPositionOptionsGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(SidebarPosition)));

        _sidebarPositionLabel = NewLabel();
        layout.SetCellView(1, 0, _sidebarPositionLabel);
        layout.SetCellView(1, 1, _sidebarPositionOptionsGroup.Add(NewSidebarPositionOptionElement(true)));
        layout.SetCellView(1, 2, _sidebarPositionOptionsGroup.Add(NewSidebarPositionOptionElement()));
        layout.SetCellView(1, 3, _sidebarPositionOptionsGroup.Add(NewSidebarPositionOptionElement(true)));
        _pageLayout.Add(layout);
    }

    internal static XView NewSidebarPositionOptionButton(string title, int leftPadding = 6)
        => new XTextView(title, true)
        {
            TextAlign = XContentAlignment.MiddleCenter,
            Padding = new XThickness(leftPadding, 0, 6, 6),
        };

    internal static XRadioButtonView NewSidebarPositionOptionElement(bool noRightBorder = false)
    {
        var radioButtonView = new XRadioButtonView
        {
            Padding = new XThickness(12, 6)
        };
        StyleSidebarPositionOptionElement(radioButtonView, noRightBorder);
        return radioButtonView;
    }

    /// <summary>
    /// Gives a radio cell top and bottom borders of 1 and no left border. Passing true for
    /// noRightBorder adds a right border of 1, so in row 1 only the first and third cells get one.
    /// </summary>
    internal static void StyleSidebarPositionOptionElement(XView radioButtonView, bool noRightBorder = false)
    {
        radioButtonView.Borders = new XThickness(0, 1, noRightBorder ? 1 : 0, 1);
        radioButtonView.BorderColor = Theme.LightBorderColor;
    }

    /// <summary>
    /// Replaces the shown component view with v, or only removes the old one when v is null. The
    /// position radio group is unbound from the model along with the old view and bound to the new
    /// component's position property, so it never drives two components.
    /// </summary>
    void SetComponentView(SidebarComponentType sidebarComponentType, XView v)
    {
        Title = "Sidebar Component - " + SidebarModel.GetComponentTitle(sidebarComponentType);

        // Layout is suspended so the remove and the add are laid out together.
        _pageLayout.SuspendLayout();

        if (_currentComponentView != null)
        {
            _pageLayout.Remove(_currentComponentView);
            _currentSidebarComponentType = SidebarComponentType.None;
            _currentComponentView = null;

            _sidebarPositionLabel.Text = "";
            _sidebarPositionOptionsGroup.UnbindFromSource(SidebarModel);
        }

        if (v != null)
        {
            _pageLayout.Add(v);
            _currentSidebarComponentType = sidebarComponentType;
            _currentComponentView = v;

            _sidebarPositionLabel.Text = SidebarModel.GetComponentTitle(sidebarComponentType);
            _sidebarPositionOptionsGroup.BindToSource(nameof(_sidebarPositionOptionsGroup.CheckedIndexEnum), BlindsModel.SidebarModel, SidebarModel.GetComponentPositionPropertyName(sidebarComponentType));
        }

        _pageLayout.ResumeLayout();
    }

    /// <summary>
    /// Creates the editor on first use only, rebinds its text to this component type, then shows
    /// it.
    /// </summary>
    void ShowCustomComponent(SidebarComponentType sidebarComponentType)
    {
        if (_editCustomComponentView == null)
        {
            _editCustomComponentView = new EditCustomComponentView(BlindsModel.SidebarModel);
        }

        _editCustomComponentView.StartEditing(sidebarComponentType);
        SetComponentView(sidebarComponentType, _editCustomComponentView);
    }
}
