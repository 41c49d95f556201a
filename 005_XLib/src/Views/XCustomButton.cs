/*
 * A button that paints itself instead of using a native control. ApplyButtonStyling turns the
 * enabled, pressed, selected, hover and focus state into a background gradient brush, a border
 * colour and a text colour. LayoutContent splits the content area into an image rectangle and a
 * text rectangle, and OnDraw paints into them. State properties live in the named property store,
 * and OnPropertyChanged routes each change to a handler that restyles or relayouts. Mouse events
 * set Pressed and Hover. When IsMaui is true, styling, layout and drawing mostly fall back to the
 * base view.
 */
using System;
using System.Drawing;

using XLib.Drawing;


namespace XLib.Views;


/// <summary>
/// A Custom Button.
/// </summary>
/// 
/// <remarks>
/// <para>
/// A custom view with the style, padding and margins of a button, which draws its own
/// text and image.
/// </para>
/// </remarks>
public class XCustomButton: XCustomView
{
    /// <summary>
    /// These are the fallbacks the property getters return until ButtonColor, ButtonBorderColor or
    /// SelectedColor is set.
    /// </summary>
    public static readonly Color DefaultButtonColor       = Color.WhiteSmoke;
    public static readonly Color DefaultButtonBorderColor = Color.LightGray;
    public static readonly Color DefaultSelectedColor     = Color.Orange;

    public XCustomButton(): this("", "")
    {
    }

    public XCustomButton(string text): this("", text)
    {
    }

    /// <summary>
    /// The action runs after base.OnClick, and only for left-button clicks.
    /// </summary>
    public XCustomButton(string text, Action action): this("", text)
    {
        _clickAction = action;
    }

    public XCustomButton(string name, string text): this(name, text, 0)
    {
    }

    public XCustomButton(string name, string text, float fontSize): base(name)
    {
        SuspendLayout();

        // ForeColor is set before ApplyButtonStyling, because styling copies ForeColor into the
        // text colour of an enabled button.
        Text = text;

        if (fontSize > 0) {
            FontSize = fontSize;
        }

        // Setting defaults on the ForeColor determines the 
        // default color for the text used on the button (based on 
        // Enabled/Selected).
        ForeColor = Color.Black;

        MarginsAll  = 3;
        BordersAll = 1;
        PaddingAll = 6;

        // This computes the initial brush, border colour and text colour, which OnDraw needs
        // before any state change happens.
        ApplyButtonStyling();
        ResumeLayout();
    }

    public Color ButtonColor {
        get => GetProperty("ButtonColor", DefaultButtonColor);
        set => SetProperty("ButtonColor", value);
    }

    public Color ButtonBorderColor {
        get => GetProperty("ButtonBorderColor", DefaultButtonBorderColor);
        set => SetProperty("ButtonBorderColor", value);
    }

    public bool GradientButton {
        get => GetProperty("GradientButton", true);
        set => SetProperty("GradientButton", value);
    }

    public Color SelectedColor {
        get => GetProperty("SelectedColor", DefaultSelectedColor);
        set => SetProperty("SelectedColor", value);
    }

    /// <summary>
    /// Set to false if you don't want to respond to mouse hovering events.
    /// </summary>
    public bool EnableHover {
        get => GetProperty("EnableHover", true);
        set => SetProperty("EnableHover", value);
    }

    /// <summary>
    /// This is the colour computed by the last ApplyButtonStyling call, not ForeColor itself; a
    /// disabled button draws in gray here.
    /// </summary>
    public Color TextDrawColor => _textColor;

    /// <summary>
    /// When set, layout reserves a Font.Height square for it (unless ImageSize is set), and OnDraw
    /// calls it with the image rectangle after drawing Image.
    /// </summary>
    public XViewDrawMethod ImageDrawMethod {
        get => _imageDrawMethod;

        set {
            _imageDrawMethod = value; 
            Invalidate();
        }
    }

    public bool SquareButton {
        get => GetProperty("SquareButton", false);
        set => SetProperty("SquareButton", value);
    }

    /// <summary>
    /// The image displayed on this button.
    /// </summary>
    public XBitmap? Image {
        get => GetProperty<XBitmap>("Image", null);
        set => SetProperty("Image", value);
    }

    /// <summary>
    ///  The resource id of the image that will be displayed on this button.
    /// </summary>
    public string ImageSource {
        // OnImageSourceChanged turns this id into Image by loading it from the app resources
        // assembly; an empty id clears Image.
        get => GetString(string.Empty);
        set => Set(value);
    }

    public XContentAlignment ImageAlignment {
        get => GetProperty("ImageAlignment", XContentAlignment.TopCenter);
        set => SetProperty("ImageAlignment", value);
    }

    /// <summary>
    /// Alignment of the button text.
    /// </summary>
    public XContentAlignment ContentAlignment {
        get => GetProperty("ContentAlignment", XContentAlignment.MiddleCenter);
        set => SetProperty("ContentAlignment", value);
    }

    /// <summary>
    /// The size of the image to be drawn on the button (or all 0's for natural / default sizing)
    /// </summary>
    public Size ImageSize {
        get => GetProperty("ImageSize", Size.Empty);

        set => SetProperty("ImageSize", value);
    }

    /// <summary>
    /// The gap between the image and text in pixels.
    /// </summary>
    /// <remarks>
    /// Valid only with horizontal images.
    /// If the value is -1 the gap defaults to the buttons horizontal padding size.
    /// </remarks>
    public int ImageTextSpacing {
        // The default of -1 makes the gap fall back to the horizontal padding when there is text.
        // Values of 0 or more are scaled by DevicePixelScaling.
        get => GetInt(-1);

        set => Set(value);
    }

    /// <summary>
    /// If the button is pressed.
    /// </summary>
    public bool Pressed {
        get => GetProperty("Pressed", false);
        set => SetProperty("Pressed", value);
    }

    /// <summary>
    /// Is the mouse over the button.
    /// </summary>
    public bool Hover {
        get => GetProperty("Hover", false);
        set => SetProperty("Hover", value);
    }

    /// <summary>
    /// Is the Selected mode of the button turned on.
    /// </summary>
    public bool Selected {
        get => GetProperty("Selected", false);
        set => SetProperty("Selected", value);
    }

    public bool WordWrap {
        get => _wordWrap;
        // This is read only by LayoutContent, so a new value takes effect at the next layout.
        set => _wordWrap = value;
    }

    protected override void OnClick(XViewUIEventArgs e)
    {
        // Clicks from other buttons are dropped entirely, without calling the base handler.
        if (e.Button == XMouseButton.Left) {
            base.OnClick(e);
            _clickAction?.Invoke();
        }
    }

    protected override void OnTextChanged()
    {
        base.OnTextChanged();
        Invalidate();
    }

    protected override void OnEnabledChanged()
    {
        base.OnEnabledChanged();
        ApplyButtonStyling();
    }

    protected override void OnFocusedChanged()
    {
        base.OnFocusedChanged();
        ApplyButtonStyling();
    }

    protected override void OnFontChanged()
    {
        base.OnFontChanged();
        Invalidate();
    }

    protected override void OnForeColorChanged()
    {
        base.OnForeColorChanged();
        ApplyButtonStyling();
    }

    protected override void OnPropertyChanged(string name)
    {
        // Under Maui no per-property handler runs; only the base handling does.
        if (IsMaui) {
            base.OnPropertyChanged(name);
            return;
        }
    
    
        // Colour and state properties restyle the button, image and spacing properties relayout
        // and redraw, and SquareButton relayouts only; the base handler always runs afterwards.
        switch (name) {
            case "ButtonColor":
                OnButtonColorChanged();
                break;

            case "ButtonBorderColor":
                OnButtonBorderColorChanged();
                break;

            case "GradientButton":
                OnGradientButtonChanged();
                break;

            case "SelectedColor":
                OnSelectedColorChanged();
                break;

            case "SquareButton":
                OnSquareButtonChanged();
                break;
            case "Image":
                OnImageChanged();
                break;
            case "ImageSource":
                OnImageSourceChanged();
                break;
            case "ImageAlignment":
                OnImageAlignmentChanged();
                break;
            case "ImageSize":
                OnImageSizeChanged();
                break;
            case "ImageTextSpacing":
                OnImageTextSpacingChanged();
                break;
            case "Pressed":
                OnPressedChanged();
                break;
            case "Hover":
                OnHoverChanged();
                break;

            case "EnableHover":
                OnEnableHoverChanged();
                break;

            case "Selected":
                OnSelectedChanged();
                break;
        }

        base.OnPropertyChanged(name);
    }

    protected virtual void OnButtonColorChanged()
    {
        ApplyButtonStyling();
    }

    protected virtual void OnButtonBorderColorChanged()
    {
        ApplyButtonStyling();
    }

    protected virtual void OnGradientButtonChanged()
    {
        ApplyButtonStyling();
    }

    protected virtual void OnSelectedColorChanged()
    {
        ApplyButtonStyling();
    }

    protected virtual void OnSquareButtonChanged()
    {
        // SquareButton only changes the ideal size, so layout is needed but not restyling.
        RequiresLayout();
    }

    protected virtual void OnImageChanged()
    {
        RequiresLayout();
        Invalidate();
    }

    protected virtual void OnImageSourceChanged()
    {
        // Under Maui the image is not loaded here.
        if (IsMaui) {
            return;
        }


        string resourceId = ImageSource;

        if (string.IsNullOrEmpty(resourceId)) {
            Image = null;
            return;
        }

        Image = XBitmap.FromResource(XPlatform.AppResourcesAssembly, resourceId);
    }

    protected virtual void OnImageAlignmentChanged()
    {
        RequiresLayout();
        Invalidate();
    }

    protected virtual void OnImageSizeChanged()
    {
        RequiresLayout();
        Invalidate();
    }

    protected virtual void OnImageTextSpacingChanged()
    {
        RequiresLayout();
        Invalidate();
    }

    protected virtual void OnPressedChanged()
    {
        ApplyButtonStyling();
    }

    protected virtual void OnHoverChanged()
    {
        ApplyButtonStyling();
    }

    protected virtual void OnEnableHoverChanged()
    {
        ApplyButtonStyling();
    }

    protected virtual void OnSelectedChanged()
    {
        ApplyButtonStyling();
    }

    protected override void OnUIEvent(XViewUIEventArgs e)
    {
        // State is updated before base.OnUIEvent runs, so anything the base raises already sees
        // the new Pressed and Hover values.
        if (e.EventType == XViewUIEventType.MouseDown && e.Button == XMouseButton.Left) {
            Pressed = true;
        }
        else if (e.EventType == XViewUIEventType.MouseUp && e.Button == XMouseButton.Left) {
            Pressed = false;
        }
        else if (e.EventType == XViewUIEventType.MouseEnter) {
            Hover = true;
        }
        else if (e.EventType == XViewUIEventType.MouseLeave) {
            Hover = false;
        }
        else if (e.EventType == XViewUIEventType.Cancel) {
            // We have lost focus, or something. We may want to cancel any tracking,
            // or unpress the button.
            Pressed = false;
        }

        base.OnUIEvent(e);
    }

    /// <summary>
    /// Applies the colours of the button for its current state.
    /// </summary>
    protected void ApplyButtonStyling()
    {
        // Under Maui only the border is adjusted (removed on Windows, recoloured elsewhere); no
        // brush or text colour is computed.
        if (IsMaui) {
            if (IsWindows) {
                BordersAll = 0;

            } else {
                BorderColor = ButtonBorderColor;
            }

            return;
        }
        

        Color textColor;
        Color gradientLightColor, gradientDarkColor;
        float  gradientAngle = 90;

        Color lineColor;

        // A disabled button ignores Pressed, Selected and Hover: gray text, a flat fill made by
        // lightening ButtonColor, and a light gray border.
        if (!Enabled) {
            // not enabled
            textColor        = Color.Gray;
            gradientLightColor = ButtonColor.Lighten(0.5);
            gradientDarkColor  = gradientLightColor;
            lineColor        = Color.LightGray;
        }
        else {
            textColor = ForeColor;

            Color buttonColor;

            // Pressed lightens whichever colour is current, selected or normal. Hover is then
            // blended towards SelectedColor at 0.25, even while pressed.
            if (Pressed) {
                buttonColor = (Selected ? SelectedColor : ButtonColor).Lighten(0.5);
            }
            else if (Selected) {
                buttonColor = SelectedColor;
            }
            else {
                buttonColor = ButtonColor;
            }

            if (EnableHover && Hover) {
                buttonColor = buttonColor.Interpolate(SelectedColor, 0.25);
            }

            // Angle 90 normally and 270 when pressed flips the gradient direction. The
            // non-gradient branch gives both ends the same colour, so the brush is flat.
            if (GradientButton) {
                if (Pressed) {
                    gradientAngle = 270;
                }

                gradientLightColor = buttonColor.Lighten(0.5);
                gradientDarkColor  = buttonColor.Darken(0.25);
            }
            else {
                gradientLightColor = buttonColor;
                gradientDarkColor  = buttonColor;
            }

            lineColor = ButtonBorderColor;
            // Focus is shown by the border colour only on Windows.
            if (XPlatform.IsWindows) {
                if (Focused) {
                    lineColor = Color.RoyalBlue;
                }
            }

        }

        _textColor = textColor;


        // A new brush is assigned on every styling pass.
        BackgroundBrush = new XGradientBrush(gradientLightColor, gradientDarkColor, gradientAngle);
        BorderColor    = lineColor;
    }

    protected override Size LayoutContent(Rectangle layoutRect, bool returnIdealSizeOnly)
    {
        if (IsMaui) {
            return base.LayoutContent(layoutRect, returnIdealSizeOnly);
        }
    
    
        Size textSize;
        Size imageSize;
        Size contentSize;

        // An empty area returns without touching _imageRect or _textRect, so the rectangles from
        // the previous layout remain.
        if (layoutRect.IsEmpty) {
            return Size.Empty;
        }

        bool hasText = !string.IsNullOrEmpty(Text);

        if (hasText) {
            // The available width bounds the measured text when word wrap is on.
            textSize = XPlatform.MeasureText(Font, Text, layoutRect.Width, _wordWrap);
        }
        else {
            textSize = Size.Empty;
        }

        // Image size precedence is ImageSize, then a Font.Height square for a draw method, then
        // Image scaled to Font.Height. For example, a 64x32 image with Font.Height 16 gives 32x16.
        bool hasImageSize = !ImageSize.IsEmpty;

        if (hasImageSize) {
            imageSize = ImageSize;
        }
        else if (ImageDrawMethod != null) {
            imageSize = new Size(Font.Height, Font.Height);
        }
        else if (Image != null) {
            imageSize = CalcSizeImageToHeight(Font.Height);
        }
        else {
            imageSize = Size.Empty;
        }

        if (!imageSize.IsEmpty) {
            XAlignment iha = ImageAlignment.HorizontalAlignment;

            // Start or End alignment places the image beside the text; any other alignment places
            // it above.
            if (iha == XAlignment.Start || iha == XAlignment.End) {
                // Horizontal image.
                // image to the right of the content takes up a horizontal rectangle
                int gap = 0;

                if (ImageTextSpacing >= 0) {
                    // For example, a spacing of 4 at scaling 2 gives a gap of 8 pixels.
                    gap = (int)(ImageTextSpacing * XPlatform.NativeViews.DevicePixelScaling);
                }
                else if (hasText) {
                    gap = DevicePadding.Horizontal;
                }

                // The ideal size sums the widths and takes the taller height; for example, an
                // image of 16x16, a gap of 6 and text of 50x14 give 72x16.
                if (returnIdealSizeOnly) {
                    // Calc our ideal size.

                    contentSize = new Size(imageSize.Width + gap + textSize.Width,
                                            Math.Max(imageSize.Height, textSize.Height));
                }

                else {
                    // Content size.

                    if (!hasText) {
                        // no text.
                        _imageRect    = layoutRect;
                        _textRect     = Rectangle.Empty;
                        contentSize = layoutRect.Size;
                    }
                    else {
                        // The gap is counted in the block width only when ImageTextSpacing is set;
                        // a gap taken from the padding still separates image and text but is not
                        // part of the width used for centring.
                        int width = imageSize.Width + textSize.Width;

                        if (ImageTextSpacing >= 0) {
                            width += gap;
                        }

                        int left;

                        // Any horizontal alignment other than Start centres the block; for
                        // example, a width of 200 and a block of 100 give left = Left + 50.
                        if (ContentAlignment.HorizontalAlignment == XAlignment.Start)
                        {
                            left = layoutRect.Left;

                        }
                        else {
                            left = layoutRect.Left + (layoutRect.Width - width) / 2;
                        }


                        // For End, the image sits at the right end of the block and the text sits
                        // to its left across the gap. Each left edge is clamped to layoutRect.Left
                        // so neither starts outside the area.
                        if (iha == XAlignment.End) {
                            // Content | Image.

                            int right        = Math.Min(layoutRect.Right, left + width);
                            int imageLeft  = Math.Max(layoutRect.Left, right - imageSize.Width);
                            int imageTop   = layoutRect.Top + (layoutRect.Height - imageSize.Height) / 2;
                            _imageRect = new Rectangle(imageLeft, imageTop, imageSize.Width, imageSize.Height);

                            // clip text to what we have.
                            int textLeft = Math.Max(layoutRect.Left, imageLeft - gap - textSize.Width);

                            int textRight = textLeft + textSize.Width;

                            // Moving the top up by half the font's top space and adding the same
                            // amount to the height keeps the bottom edge where it was.
                            int extra    = (int)Font.FontMetrics.TopSpace / 2;

                            int textTop      = layoutRect.Top - extra;
                            int textHeight = layoutRect.Height + extra;
                            _textRect = new Rectangle(textLeft, textTop, textRight - textLeft,
                                                      textHeight);
                        }
                        else {
                            // Image | Content.

                            int right = Math.Min(layoutRect.Right, left + width);
                            // For Start, the text is pushed to the right end of the block and the
                            // image goes to its left across the gap.
                            int textLeft  = Math.Max(layoutRect.Left, right - textSize.Width);
                            _textRect = new Rectangle(textLeft, layoutRect.Top, right - textLeft,
                                                      layoutRect.Height);

                            int imageLeft = Math.Max(layoutRect.Left, textLeft - gap - imageSize.Width);
                            int imageTop  = layoutRect.Top + (layoutRect.Height - imageSize.Height) / 2;
                            _imageRect = new Rectangle(imageLeft, imageTop, imageSize.Width, imageSize.Height);
                        }

                        contentSize = layoutRect.Size;
                    }
                }
            }
            else {
                // VERTICAL image.
                // image above the content takes up a vertical rectangle.
                if (returnIdealSizeOnly) {
                    // Calc our ideal size.
                    contentSize = new Size(Math.Max(imageSize.Width, textSize.Width),
                                    imageSize.Height + textSize.Height);
                }
                else {
                    // Images top half, content bottom half.
                    Rectangle r = layoutRect;

                    if (hasText) {
                        // The image area takes half the height, or less if the text needs more;
                        // for example, a height of 100 with text 30 high gives min(50, 70) = 50.
                        r.Height = Math.Min(layoutRect.Height / 2,
                                             layoutRect.Height - textSize.Height);
                    }

                    // An explicit ImageSize is centred at that size; otherwise the image gets the
                    // largest centred square in the area, whatever its aspect.
                    if (hasImageSize) {
                        _imageRect = r.CenterRectangle(ImageSize.Width, ImageSize.Height);
                    }

                    else {
                        // i = image.
                        // fit image to square.
                        int i = Math.Min(r.Width, r.Height);
                        _imageRect = r.CenterRectangle(i, i);
                    }

                    // Content rectangle.
                    _textRect = new Rectangle(layoutRect.Left, r.Bottom, layoutRect.Width,
                                              layoutRect.Height - r.Height);

                    contentSize = layoutRect.Size;
                }
            }
        }
        else {
            // NO IMAGE
            // We possibly have text.

            if (returnIdealSizeOnly) {
                // Without an image the ideal size is just the measured text, which is empty if
                // there is no text.
                contentSize = textSize;
            }
            else {
                // Content rectangle.
                _textRect = layoutRect;
                contentSize = layoutRect.Size;
            }
        }

        if (returnIdealSizeOnly) {
            // The minimum width is applied before squaring; for example, 40x24 becomes 40x40 when
            // SquareButton is set.
            if (contentSize.Width < MinimumContentWidth)
            {
                contentSize.Width = MinimumContentWidth;
            }

            if (SquareButton) {
                int S = Math.Max(contentSize.Width, contentSize.Height);
                contentSize = new Size(S, S);
            }
        }
        else {
            // The rectangles were built in layoutRect coordinates and are shifted by the offset
            // between the origins of ContentRect and layoutRect, which is where OnDraw uses them.
            int dx = ContentRect.X - layoutRect.X;
            int dy = ContentRect.Y - layoutRect.Y;
            _imageRect.Offset(dx, dy);
            _textRect.Offset(dx, dy);
        }

        return contentSize;
    }

    /// <summary>
    /// Draw the content of the button.
    /// </summary>
    /// <param name="g">Graphics to draw on</param>
    public override void OnDraw(XGraphics g)
    {
        base.OnDraw(g);

        if (IsMaui) {
            return;
        }
    
        
    
        if (Image != null) {
            // The image is drawn with Rectangle.Empty as the second rectangle, then any draw
            // method on top of it, then the text in the styled colour.
            g.DrawImage(Image, _imageRect, Rectangle.Empty);
        }

        if (_imageDrawMethod != null) {
            _imageDrawMethod(this, g, _imageRect);
        }

        g.DrawText(Text, Font, _textRect, _textColor, ContentAlignment);
    }

    /// <summary>
    /// This scales the image proportionally to the given height; for example, 64x32 at height 16
    /// gives 32x16. A missing image or a height that is not positive returns an empty size after
    /// asserting.
    /// </summary>
    private Size CalcSizeImageToHeight(int height)
    {
        if(!Image.AssertNotNull("Image", "CalcSizeImageToHeight"))
        {
            return Size.Empty;
        }

        if(!(height > 0).Assert("CalcSizeImageToHeight", "CalcSizeImageToHeight"))
        {
            return Size.Empty;
        }

        float k  = height / (float)Image.Height;

        return new Size((int)(Image.Width * k), height);
    }

    private XViewDrawMethod _imageDrawMethod;

    protected Action _clickAction;

    /// <summary>
    /// This stays black until the first ApplyButtonStyling call sets it.
    /// </summary>
    private Color _textColor = Color.Black;

    private bool _wordWrap = true;

    /// <summary>
    /// Both rectangles are filled by a full layout pass; ideal-size passes leave them unchanged.
    /// </summary>
    private Rectangle _imageRect = Rectangle.Empty;
    private Rectangle _textRect     = Rectangle.Empty;
}
