using System;


using XLib.Drawing;
using XLib.Native.Views;


namespace XLib.Views;

/// <summary>
/// Views a button.
/// </summary>
public class XButtonView: XView
{
    public static XThickness XButtonViewDefaultMargins { get; set; }

    public static XThickness XButtonViewDefaultPadding { get; set; }

    /// <summary>
    /// Default constructor.
    /// </summary>
    public XButtonView(): this(null, "", -1)
    {
    }

    /// <param name="text">The text the button will dislay.</param>
    public XButtonView(string text): this(null, text, -1)
    {
    }

    /// <param name="name">The name of the view.</param>
    /// <param name="text">The text the button will dislay.</param>
    public XButtonView(string name, string text): this(name, text, -1)
    {
    }

    /// <param name="name">The name of the view.</param>
    /// <param name="text">The text the button will dislay.</param>
    /// <param name="fontSize">The font size of the button label.</param>
    /// <remarks>
    /// The text gets displayed on the button.
    /// </remarks>
    /// 
    public XButtonView(string name, string text, float fontSize): base(name)
    {
        // Uses the shared static defaults at the time of construction; changing them later does
        // not affect buttons already made.
        Margins = XButtonViewDefaultMargins;
        Padding = XButtonViewDefaultPadding;

        Text = text;
        
        if (fontSize > 0) {
            FontSize = fontSize;
        }
    }

    public override INativeView NativeView =>
        // Lazy instantiation of the native view.
        _nativeButtonView ??= XPlatform.NativeViews.CreateButtonView(this);

    protected INativeButtonView _nativeButtonView;
}
