using System;
using System.Collections.Generic;
using System.Drawing;

using XLib.Drawing;



namespace XLib.Views;

/// <summary>
/// View a bar that can contain a number of child buttons.
/// </summary>
/// 
/// <example>
/// A typical use WOULD be:
/// <code>
///     var bar = new XButtonBar();
///     bar.AddButton("Save", saveAll);
///     bar.AddButton("Send ...", sendData);
///     bar.AddButton("Back", backIt);
/// </code>
/// </example>
public class XButtonBar: XTableLayoutView
{

    /// <summary>
    /// Default constructor.
    /// </summary>
    public XButtonBar()
    {
        BackColor      = Color.White;
        Borders             = new XThickness(0, 1, 0, 0);
        BorderColor          = Color.LightGray;
        // Big buttons get more vertical padding, a quarter of the default font size, while small
        // buttons get 3 on every side.
        PaddingBigButton    = new XThickness(3, (int)(DefaultFontSize / 4));
        PaddingSmallButton = new XThickness(3);
        _buttons             = new List<XView>();
        FillParent              = true;
        PaddingAll               = (int)(DefaultFontSize / 4);
        DefaultCellAlignment = XContentAlignment.MiddleCenter;
    }

    /// <summary>
    /// Create a button. A derived class may want to override this to use their own button.
    /// </summary>
    /// <param name="text"> Text of the button.</param>
    /// <returns>A new button.</returns>
    protected virtual XView CreateButton(string text)
    {
        return new XButtonView(text);
    }

    /// <summary>
    /// The number of buttons on this bar.
    /// </summary>
    public int ButtonCount => _buttons.Count;


    /// <summary>
    /// True if any of the buttons are visible.
    /// </summary>
    public bool HasVisibleButtons {
        get {
            foreach (XView button in _buttons) {
                if (button is { Visible: true }) {
                    return true;
                }
            }

            return false;
        }
    }


    /// <summary>
    /// Clear this bar of all buttons.
    /// </summary>
    public override void Clear()
    {
        base.Clear();
        // The button list is kept in step with the table columns, so both are cleared together.
        _buttons.Clear();
    }

    public XView AddSmallButton(string name, Action clickAction = null)
    {
        // A null name makes NewButtonName generate a numbered one.
        return AddButton(null, name, false, clickAction);
    }

    /// <summary>
    /// Add a new button to this bar.
    /// </summary>
    /// 
    /// <remarks>
    /// Single-line text gets a big button, multi-line text a small one.
    /// </remarks>
    /// 
    /// <param name="text">  The test for this new button. </param>
    /// <param name="clickAction"> The code to execute when this button gets clicked. </param>
    /// <param name="relWidth"> The width of this button relative to any other buttons in this bar.</param>
    public XView AddButton(string text, Action clickAction = null, float relWidth = 1.0f)
    {
        // if single line use big button.
        bool isSingleLine = !text.Contains("\n");

        // Only a width other than 1 goes through the overload that sets a column width; the
        // default width uses the named overload.
        return relWidth == 1.0f ? AddButton(null, text, isSingleLine, clickAction) : 
                   AddButton(NewButton(null, text, isSingleLine, clickAction), relWidth);
    }

    /// <summary>
    /// Add a new button to this bar.
    /// </summary>
    /// <param name="name"> The name of this new button.</param>
    /// <param name="text">  The test for this new button.</param>
    /// <param name="isBigButton">True to use a big button.</param>
    /// <param name="clickAction">The code to execute when this button gets clicked.</param>
    /// <returns>A new button.</returns>
    public XView AddButton(string name, string text, bool isBigButton, Action clickAction = null)
    {
        return AddButton(NewButton(name, text, isBigButton, clickAction));
    }



    /// <summary>
    /// Add a new button to this bar.
    /// </summary>
    /// <param name="button"> The button.</param>
    /// <param name="width">The width of the button relative to the other buttons already on this bar.</param>
    /// <returns>The passed in button.</returns>
    public XView AddButton(XView button, float width=1.0f)
    {
        // The new button goes into a new column at the end of the single row, so its index in the
        // button list matches its column.
        int col = ColumnCount;

        SetCellView(0, col, button);

        SetColumnWidth(col, width);
        _buttons.Add(button);

        return button;
    }

    /// <summary>
    /// Create a new button. This button isn't added to the bar. Call AddButton() after this to add it.
    /// </summary>
    ///
    /// <param name="name">The name of this new button.</param>
    /// <param name="text">The test for this new button.</param>
    /// <param name="isBigButton">True to use a big button.</param>
    /// <param name="clickAction">The code to execute when this button gets clicked.</param>
    /// <returns>A new button.</returns>
    public XView NewButton(string name, string text, bool isBigButton, Action clickAction = null)
    {
        XView btn = CreateButton(text);
        // Hidden buttons keep their column, so the other buttons do not move when one is hidden.
        btn.GoneWhenNotVisible = false;
        btn.Name = NewButtonName(name);

        if (isBigButton) {
            btn.Padding = PaddingBigButton;
            btn.FillParent = true;
        }
        else {
            btn.Padding = PaddingSmallButton;
            btn.WidthFillParent = true;
            // Small buttons use 80% of the font size and fill only the width of their cell.
            btn.FontSize *= 0.8f;
        }

        if (clickAction != null) {
            btn.Click += (s, _)=> clickAction();
        }

        return btn;
    }





    /// <summary>
    /// Make a name for a new button.
    /// </summary>
    /// <param name="name">The name of the button, or null to generate a name.</param>
    /// <returns>A name.</returns>
    protected string NewButtonName(string name=null)
    {
        // A generated name uses the counter; the counter still moves on when a name is given, so
        // generated numbers are not reused.
        name ??= "#Button" + _buttonNum;
        _buttonNum++;
        return name;
    }


    public void AddEmptyNarrowSpace()
    {
        AddEmptySpace(0.1f);
    }

    public void AddEmptySpace()
    {
        AddEmptySpace(0.25f);
    }

    public void AddEmptyButtonSpace()
    {
        AddEmptySpace(1.0f);
    }

    /// <summary>
    /// Add an empty gap of the given relative width.
    /// </summary>
    public void AddEmptySpace(float width)
    {
        // A null entry keeps the button list indices lined up with the columns; HasVisibleButtons
        // skips such entries.
        _buttons.Add(null);
        ColumnCount = ColumnCount + 1;
        SetColumnWidth(ColumnCount - 1, width);
    }

    /// <summary>
    /// Make a button bigger or smaller.
    /// </summary>
    /// <param name="btn">The button to resize.</param>
    /// <param name="width">The relative width to resize this button to.</param>
    public void SetButtonWidth(XView btn, float width)
    {
        if(!btn.AssertNotNull("btn", "SetButtonWidth")) {
            return;
        }

        // The button's list index is its column index, which relies on spaces adding null entries.
        int ind = _buttons.IndexOf(btn);

        if (!(ind >= 0 && ind < ColumnCount && _buttons.Contains(btn)).Assert("Button not part of Button Bar", "SetButtonWidth")) {
            return;
        }

        SetColumnWidth(ind, width);
    }


    

    protected XThickness PaddingBigButton;

    protected XThickness PaddingSmallButton;


    private List<XView> _buttons;

    private int _buttonNum = 1;
}
