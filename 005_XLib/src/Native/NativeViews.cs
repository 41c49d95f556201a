/*
 * Defines the factory each platform implements to create native views for XLib views, together
 * with shared display defaults. Init and the AppView setter set up the host, and each Create
 * method pairs one X view with its native counterpart.
 */
using System.Drawing;
using XLib.Drawing;
using XLib.Native.Views;
using XLib.Views;

namespace XLib.Native
{
  public abstract class NativeViews
  {
    /// <summary>The design time horizontal resolution (Dots Per Inch)</summary>
    public float XDpi = 96;
    /// <summary>The design time vertical resolution (Dots Per Inch) </summary>
    public float YDpi = 96;

    /// <summary>
    /// Starts at 1, meaning no scaling until a platform sets it.
    /// </summary>
    public float DevicePixelScaling = 1;
    public string DefaultFontName = "";
    public float DefaultFontSize = 12f;
    public float DefaultNativeFontSize = 12f;
    /// <summary>
    /// A dark grey, with red, green and blue each 76 and fully opaque.
    /// </summary>
    public Color DefaultTextColor = Color.FromArgb(76, 76, 76);
    public Color DefaultBackColor = Color.WhiteSmoke;
    public int DragStartThreshold = 10;

    public abstract void Init();
    public abstract XView AppView { set; }

    public abstract XUserInterfaceIdiom UserInterfaceIdiom { get; }
    public abstract XOrientation DeviceOrientation { get; }

    public abstract INativeLayoutView CreateLayoutView(XLayoutView xParent);
    public abstract INativeTextView CreateTextView(XTextView xTextView);
    public abstract INativeTextEditView CreateTextEditView(XTextEditView xTextEditView);
    public abstract INativeButtonView CreateButtonView(XButtonView xButtonView);
    public abstract INativeCheckboxView CreateCheckboxView(XCheckboxView xCheckboxView);
    public abstract INativeRadioButtonView CreateRadioButtonView(XRadioButtonView xRadioButtonView);
    public abstract INativeCustomView CreateCustomView(XCustomView xCustomView);
    public abstract INativeWebView CreateWebView(XWebView xWebView);
    public abstract INativeWebView2 CreateWebView2(XWebView2 xWebView2);
    public abstract INativeDatePickerView CreateDatePickerView(XDatePickerView xDatePickerView);
    /// <summary>
    /// The only factory with a fallback: it logs an error and returns null, so callers must handle
    /// a missing message box.
    /// </summary>
    public virtual INativeMessageBox CreateNativeMessageBox(XMessageBox xMessageBox) { XLog.Error("Message Box is not implemented on this platform."); return null; }

    public abstract void NotificationMessage(string message);
  }
}
