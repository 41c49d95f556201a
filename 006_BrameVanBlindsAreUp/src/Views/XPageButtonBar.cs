/*
 * Builds buttons from embedded image resources and runs a row of tab buttons, one of which is
 * shown as selected. Tab buttons are kept in a private list in the order they were added. Clicking
 * a tab stores its list position in SelectedTabButtonIndex, and the binding registered in the
 * constructor then restyles every tab. Clear empties that list along with the base buttons, so
 * list positions keep matching the tabs on the bar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views;

public class XPageButtonBar : XButtonBar {
    private readonly List<XCustomButton> _tabButtons = [];

    public XPageButtonBar() {
        PaddingAll = 0;
        // Vertical padding is a fraction of the default font size, truncated to an int; a size of
        // 12 gives 8 for big buttons and 4 for small ones.
        PaddingBigButton = new(6, (int)(DefaultFontSize * 2 / 3));
        PaddingSmallButton = new(6, (int)(DefaultFontSize / 3));
        Bind(nameof(SelectedTabButtonIndex), OnSelectedTabButtonIndexChanged);
    }

    protected override XView CreateButton(string text) {
        return new XCustomButton(text) { WordWrap = false, MarginsAll = 0 };
    }

    public XView NewImageButton(string text, string id, bool border, Action action, string imagePath) {
        // The cast relies on CreateButton returning an XCustomButton.
        XCustomButton bt = NewButton(text, id, border, action) as XCustomButton;
        bt.WordWrap = false;
        SetImage(bt, imagePath);
        return bt;
    }

    public XCustomButton2 NewImageButton(string text, string imagePath, Action clickAction = null) {
        XCustomButton2 bt = XPageBaseView.NewScreenButtonSlim();
        bt.MarginsAll = 0;
        bt.Text = text;
        bt.Name = NewButtonName();
        bt.Padding = bt.Padding.WithLeftSetTo(0);
        if (!string.IsNullOrEmpty(imagePath)) {
            // The image is loaded from XPageBaseView's assembly, while SetImage uses the assembly
            // of the runtime type of this bar.
            bt.Image = XBitmap.FromResource(typeof(XPageBaseView).Assembly, imagePath);
        }
        if (clickAction is not null) {
            bt.Click += (s, e) => clickAction();
        }
        return bt;
    }

    public XCustomButton2 NewSmallImageButton(string text, string imagePath, Action clickAction = null) {
        XCustomButton2 bt = NewImageButton(text, imagePath, clickAction);
        bt.FillParent = false;
        // The height is 1.3 times the default font height, truncated; a height of 15 gives 19.
        bt.OverrideContentHeight = (int)(XFont.DefaultFont.Height * 1.3f);
        bt.MaxFontSize = XFont.DefaultFont.Size * 1.1f;
        bt.ImagePadding = new XThickness(0, 3, 0, 3);
        return bt;
    }

    /// <summary>
    /// Logs and leaves the view unchanged when it is not an XCustomButton.
    /// </summary>
    public void SetImage(XView bt, string path) {
        XCustomButton btn = bt as XCustomButton;
        if (btn is null) {
            XLog.InternalError("Not a XCustomButton");
            return;
        }
        btn.ImageAlignment = XContentAlignment.MiddleLeft;
        btn.Image = XBitmap.FromResource(this.GetType().Assembly, path);
        btn.Padding = new XThickness(3, 6, 3, 6);
    }

    public XCustomButton2 AddImageButton(string text, string imagePath, Action action = null, float width = 1) {
        XCustomButton2 bt = NewImageButton(text, imagePath, action);
        AddButton(bt, width);
        return bt;
    }

    public XCustomButton2 AddSmallImageButton(string text, string imagePath, Action action = null, float width = 1) {
        XCustomButton2 bt = NewSmallImageButton(text, imagePath, action);
        AddButton(bt, width);
        return bt;
    }

    public XCustomButton2 AddDeleteButton(string text = "Delete", Action action = null) {
        XCustomButton2 bt = AddImageButton(text, "TrashAlt.png", action, width: -1);
        bt.ImagePadding = new(0, 6, 6, 6);
        return bt;
    }

    public XCustomButton2 AddSmallDeleteButton(string text = "Delete", Action action = null) {
        return AddSmallImageButton(text, "TrashAlt.png", action, width: -1);
    }

    public XCustomButton2 AddCreateItemButton(string text = "New", Action action = null) {
        return AddImageButton(text, "ic_add_black_36dp.png", action, width: -1);
    }

    public XCustomButton2 AddSettingsButton(Action action = null) {
        XCustomButton2 bt = NewImageButton(null, "ic_settings_black_36dp.png", action);
        bt.PaddingAll = 0;
        bt.ImagePadding = new(3);
        // Passes width -1 to AddButton instead of the default of 1, as the delete and create
        // buttons also do.
        return AddButton(bt, width: -1) as XCustomButton2;
    }

    public override void Clear() {
        base.Clear();
        _tabButtons.Clear();
    }

    public int SelectedTabButtonIndex {
        // Passes -1 as the default, which matches no tab position, so no tab is selected until one
        // is clicked or the index is set.
        get => GetInt(-1); set => Set(value);
    }

    public XCustomButton AddTabButton(string text) {
        // The count is read before the button is added, so only the first tab gets the wider left
        // border (2) and the left margin (3).
        int count = _tabButtons.Count;
        XCustomButton bt = AddButton(text) as XCustomButton;
        bt.HeightFillParent = true;
        bt.GradientButton = false;
        bt.ButtonColor = Color.WhiteSmoke;
        bt.SelectedColor = Color.White;
        bt.Padding = new(15, 0, 15, 0);
        bt.Borders = new(count == 0 ? 2 : 1, 5, 1, 1);
        bt.Margins = new(count == 0 ? 3 : 0, 0, 0, 6);
        bt.Click += (s, e) => OnTabButtonClicked(s as XCustomButton);
        bt.BoldFont = true;
        SetButtonWidth(bt, XSize.HeightOfContent);
        // The button must be in the list before UpdateTabButton runs, because that method asserts
        // it can find the button there.
        _tabButtons.Add(bt);
        UpdateTabButton(bt);
        return bt;
    }

    private void OnTabButtonClicked(XCustomButton btn) {
        if (!XLog.AssertArgumentNotNull(btn, nameof(btn)))
            return;
        // Setting the index triggers OnSelectedTabButtonIndexChanged through the binding.
        SelectedTabButtonIndex = _tabButtons.IndexOf(btn);
    }

    private void OnSelectedTabButtonIndexChanged() {
        // Layout is suspended so that restyling every tab causes one layout pass instead of one
        // per changed property.
        SuspendLayout();
        for (int i = 0; i < _tabButtons.Count; i++) {
            UpdateTabButton(_tabButtons[i]);
        }
        ResumeLayout();
    }

    private void UpdateTabButton(XCustomButton bt) {
        int index = _tabButtons.IndexOf(bt);
        if (!XLog.Assert(index != -1))
            return;
        // In both branches, top border plus top padding is 5, and bottom padding plus bottom
        // margin is 6. A selected tab uses 0 + 5 and 3 + 3, and an unselected tab uses 5 + 0 and 0
        // + 6, so the button's outer size stays the same when its state changes.
        if (index == SelectedTabButtonIndex) {
            bt.Selected = true;
            bt.ForeColor = Color.Black;
            bt.Padding = bt.Padding.WithTopSetTo(5);
            bt.Borders = bt.Borders.WithTopSetTo(0);
            bt.Padding = bt.Padding.WithBottomSetTo(3);
            bt.Margins = bt.Margins.WithBottomSetTo(3);
        }
        else {
            bt.Selected = false;
            bt.ForeColor = Color.Gray;
            bt.Padding = bt.Padding.WithTopSetTo(0);
            bt.Borders = bt.Borders.WithTopSetTo(5);
            bt.Padding = bt.Padding.WithBottomSetTo(0);
            bt.Margins = bt.Margins.WithBottomSetTo(6);
        }
    }
}
