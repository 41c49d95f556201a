using System;
using System.Drawing;

using XLib.Drawing;

namespace XLib.Views;



/// <summary>
/// Displays an image.
/// </summary>
/// <remarks>
/// The image can be scaled to fit the size of this view, or kept at its native size.
/// The image can be aligned to the view using <see cref="ImageAlign"/>  if not scaled.
/// A border can be drawn around the image if required.
/// </remarks>
public class XBitmapView: XCustomView
{

    public XBitmapView()
    {
    }

    /// <param name="image"><inheritdoc cref="Image" path="/summary"/></param>
    public XBitmapView(XBitmap? image)
    {
        _image = image;
    }

    /// <param name="image"><inheritdoc cref="Image" path="/summary"/></param>
    /// <param name="overrideImageSize"><inheritdoc cref="OverrideImageSize" path="/summary"/></param>
    public XBitmapView(XBitmap? image, Size overrideImageSize)
    {
        _image        = image;
        _overrideImageSize = overrideImageSize; 
    }

    /// <summary>
    ///     The size of the image when it is drawn to the screen.
    /// </summary>
    /// <remarks>
    ///     Set to an empty value for the default behaviour.
    /// </remarks>
    /// <seealso cref="SizeImageToHeight"/>
    public Size OverrideImageSize {
        get => _overrideImageSize;

        set {
            _overrideImageSize = value;
            RequiresLayout();
            Invalidate();
        }
    }

    /// <summary>
    ///     Sets <see cref="OverrideImageSize"/> such that the image is resized to a specific height.
    /// </summary>
    public void SizeImageToHeight(int height)
    {
        // Without an image, or with a zero height that would divide by zero, the call leaves the
        // override size unchanged.
        if (_image == null || _image.Height == 0) {
            return;
        }

        // The width keeps the image's aspect ratio; a 200x100 image sized to height 50 gets scale
        // 0.25 and becomes 100x50, and the width is truncated, not rounded.
        float scale = (float)height / _image.Height;

        int width = (int)(_image.Width * scale);
        _overrideImageSize = new Size(width, height);
        RequiresLayout();
        Invalidate();
    }

    /// <summary>
    /// Gets or sets the maximum size of the image.
    /// </summary>
    public Size MaximumImageSize {
        get => _maxImageSize;

        set {
            _maxImageSize = value;
            RequiresLayout();
            Invalidate();
        }
    }


    /// <summary>
    /// The opacity the image gets drawn with. Opacity values in the range 0.0 to 1.0.
    /// </summary>
    /// <remarks>
    /// If <see cref="Image"/> is semi-transparent, <see cref="Opacity"/> will interact with
    /// the transparency of <see cref="Image"/> (multiplicative).
    /// </remarks>
    public float Opacity {
        get => _opacity;

        set {
            _opacity = value;
            Invalidate();
        }
    }

    /// <summary>
    ///     Layout this views content.
    /// </summary>
    /// <param name="layoutRect">Rectangle we can layout in.</param>
    /// <param name="returnIdealSizeOnly">If false, only layout this view, otherwise if true only call GetIdealSize() on this view.</param>
    /// <returns>The content size of this view.</returns>
    protected override Size LayoutContent(Rectangle layoutRect, bool returnIdealSizeOnly)
    {
        Size size;

        if(returnIdealSizeOnly) {
            if (!_overrideImageSize.IsEmpty) {
                size = _overrideImageSize;
            }

            else if (_image != null) {

                // Scaling only happens when the layout width or the maximum image width is
                // constrained; otherwise the fallback below uses a font-height square.
                if (_image.Width > 0 && _image.Height > 0 && (!IsUnconstrained(layoutRect.Width)
                        || !IsUnconstrained(_maxImageSize.Width))) {
                    float maxWidth = Math.Min(layoutRect.Width, _maxImageSize.Width);
                    float maxHeight = Math.Min(layoutRect.Height, _maxImageSize.Height);
                    // The smaller of the two ratios keeps the whole image inside both limits; a
                    // 400x200 image in a 100x100 limit gets min(0.25, 0.5) = 0.25 and becomes
                    // 100x50.
                    float scale = Math.Min(maxWidth / _image.Width, maxHeight / _image.Height);

                    int width = (int)(_image.Width * scale);

                    int height = (int)(_image.Height * scale);
                    size = new Size(width, height);
                }

                else {
                    // An image with a zero dimension, or with no width limit at all, is given a
                    // square the size of the font height.
                    size = new Size(Font.Height, Font.Height);
                }
            }

            else {
                size = new Size(Font.Height, Font.Height);
            }

            // Only the width is raised to the minimum; the height is left as computed.
            if (size.Width < MinimumContentWidth) {
                size.Width = MinimumContentWidth;
            }
        }

        else {
            // In a real layout pass an override size is reported as it is, and the base size is
            // used only when there is no override.
            if (!_overrideImageSize.IsEmpty) {
                size = _overrideImageSize;
            }

            else {
                size = base.LayoutContent(layoutRect, returnIdealSizeOnly);
            }

            // The image rectangle is rebuilt on every real layout pass, which also clears the
            // cached border path.
            RecalcImageRect(layoutRect);
        }

        return size;
    }

    /// <summary>
    ///     The image to display.
    /// </summary>
    public XBitmap? Image {
        get => _image;

        set {
            _image        = value;
            RequiresLayout();
            Invalidate();
        }
    }



    public XContentAlignment ImageAlign {
        get => _imageAlign;

        set {
            _imageAlign = value;
            // Alignment does not change the ideal size, so the image rectangle is only
            // repositioned and no new layout is requested.
            RecalcImageRect(LayoutRect);
            Invalidate();
        }
    }

    /// <summary>
    ///     When <see cref="OverrideImageSize"/> is empty, scale the image to fit this view.
    /// </summary>
    public float ScaleImage {
        get => Get(1.0f);

        set {
            Set(value);
            // ScaleImage only affects where the image is placed, so only the image rectangle is
            // recalculated.
            RecalcImageRect(LayoutRect);
            Invalidate();
        }
    }

    public int ImageBorderSize {
        get => _imageBorderSize;

        set {
            _imageBorderSize = value;
            // The cached border path depends on the border width, so it is cleared and rebuilt on
            // the next draw.
            _imageBorderPath = null;
            RequiresLayout();
        }
    }

    /// <summary>
    ///     Draws the image, and a border around it if <see cref="ImageBorderSize"/> is set.
    /// </summary>
    public override void OnDraw(XGraphics g)
    {
        base.OnDraw(g);

        if (_image == null) {
            return;
        }

        // With no border, the image fills the whole image rectangle.
        if (_imageBorderSize <= 0) {
            g.DrawImage(_image, _imageRect, _imageRect, Opacity);
            return;
        }

        // The border path is built lazily and cached until the border size or the image rectangle
        // changes.
        if (_imageBorderPath == null) {
            _imageBorderPath = PathRectangle(_imageRect, _imageBorderSize);
        }

        // The image is shrunk by the border width on each side so the border is drawn around it; a
        // 100x60 rectangle with a 4 pixel border leaves a 92x52 image offset by 4,4.
        Rectangle rect = _imageRect;
        rect.Width -= _imageBorderSize * 2;
        rect.Height -= _imageBorderSize * 2;
        rect.Offset(_imageBorderSize, _imageBorderSize);
        g.DrawImage(_image, rect, rect, Opacity);
        XPen pen = new XPen(BorderColor, _imageBorderSize)
                 {
                     LineCap  = XLineCap.Square, 
                     LineJoin = XLineJoin.Mitre
        };
        g.DrawPath(pen, _imageBorderPath);
    }

    protected virtual void RecalcImageRect(Rectangle layoutRect)
    {
        // A layout rectangle with no area leaves the previous image rectangle and border path as
        // they were.
        if (layoutRect.Width <= 0 || layoutRect.Height <= 0) {
            return;
        }

        if (!_overrideImageSize.IsEmpty) {
            Size size = _overrideImageSize;
            // The override size is fitted and aligned within the layout rectangle instead of
            // scaling the image.
            _imageRect = layoutRect.ScaleSizeToFit(size, _imageAlign);
        }
        else if (_image != null && _image.Width > 0 && _image.Height > 0) {
            float maxWidth = Math.Min(layoutRect.Width, _maxImageSize.Width);
            float maxHeight = Math.Min(layoutRect.Height, _maxImageSize.Height);
            float scale = Math.Min(maxWidth / _image.Width, maxHeight / _image.Height);

            int width = (int)(_image.Width * scale);

            int height = (int)(_image.Height * scale);

            float imageScale = ScaleImage;

            if (imageScale != 1.0f) {
                // The layout area is scaled before the image is fitted, so a ScaleImage other than
                // 1 changes the space the image is aligned within.
                layoutRect = layoutRect.ScaleRectangle(imageScale);
            }

            _imageRect = layoutRect.ScaleSizeToFit(new Size(width, height), _imageAlign);
        }

        // The rectangle is worked out relative to the layout area, then moved to view coordinates
        // by the content origin.
        _imageRect.Offset(ContentRect.Location);
        _imageBorderPath = null;
    }

    private XBitmap?         _image;
    private Rectangle        _imageRect;
    private int              _imageBorderSize;
    private XGraphicsPath? _imageBorderPath;
    private Size             _overrideImageSize = Size.Empty;
    /// <summary>
    /// Unconstrained by default, so the image is limited only by the layout rectangle.
    /// </summary>
    private Size             _maxImageSize      = UnconstrainedSize;
    private XContentAlignment _imageAlign = XContentAlignment.MiddleCenter;
    private float _opacity = 1.0f;
}
