using System;

namespace XLib.Views
{
    /// <summary>
    /// Caret style
    /// </summary>
    public enum XCaretStyle {
        /// <summary>
        /// Default is the first member, so an unset caret style falls back to it.
        /// </summary>
        Default,
        Underscore,
        HalfBlock,
        FullBlock
    }

    /// <summary>
    /// Text edit input type
    /// </summary>
    public enum XTextEditInputType
    {
        /// <summary>
        /// Text
        /// </summary>
        Text,

        /// <summary>
        /// Text (URI)
        /// </summary>
        TextUri,

        /// <summary>
        /// Number (accept only 0 - 9)
        /// </summary>
        Number,

        /// <summary>
        /// Number with decimals
        /// </summary>
        NumberWithDecimals,

        /// <summary>
        /// Text shown hidden
        /// </summary>
        Password
    }

    /// <summary>
    /// XView UI event type
    /// </summary>
    public enum XViewUIEventType
    {
        /// <summary>
        /// None is the default of an uninitialised event type and names no user action.
        /// </summary>
        None,

        /// <summary>
        /// Click
        /// </summary>
        Click,

        /// <summary>
        /// Double click
        /// </summary>
        DoubleClick,

        /// <summary>
        /// Right click long press event (Android only)
        /// </summary>
        RightClickLongPress,

        /// <summary>
        /// Item selected
        /// </summary>
        Selected,

        /// <summary>
        /// Item deselected
        /// </summary>
        Deselected,

        /// <summary>
        /// Mouse enter
        /// </summary>
        MouseEnter,

        /// <summary>
        /// Mouse leave
        /// </summary>
        MouseLeave,

        /// <summary>
        /// Mouse down
        /// </summary>
        MouseDown,

        /// <summary>
        /// Mouse move
        /// </summary>
        MouseMove,

        /// <summary>
        /// Mouse up
        /// </summary>
        MouseUp,

        /// <summary>
        /// Drag start
        /// </summary>
        DragStart,

        /// <summary>
        /// Dragging
        /// </summary>
        DragMove,

        /// <summary>
        /// Drag end
        /// </summary>
        DragEnd,

        /// <summary>
        /// Key down
        /// </summary>
        KeyDown,

        /// <summary>
        /// Key up
        /// </summary>
        KeyUp,

        /// <summary>
        /// Cancel
        /// </summary>
        Cancel
    }

    /// <summary>
    /// XMessageBox buttons
    /// </summary>
    public enum XMessageBoxButtons
    {
        /// <summary>
        /// Only ok button
        /// </summary>
        Ok,

        /// <summary>
        /// Ok and Cancel button
        /// </summary>
        OkCancel,

        /// <summary>
        /// Yes and No button
        /// </summary>
        YesNo,

        /// <summary>
        /// None. If this value set, XMessageBox cannot close until call HideMessage()
        /// </summary>
        None
    }
}
