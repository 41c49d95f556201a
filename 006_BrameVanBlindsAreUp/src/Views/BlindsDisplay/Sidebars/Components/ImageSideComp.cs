/*
 * Grid-based sidebar tile with an optional image in cell (0,0) and optional auto-sizing caption
 * text. The image comes from an embedded resource named by ImageResourceName, and the caption
 * follows Text. Both child views are created on first need and hidden, not removed, when their
 * source is empty. The caption sits below the image, or to its right when SupportTextOnRight is
 * set and the view is landscape. Size changes re-run the text layout so this choice follows the
 * current shape.
 */
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;

using static XLib.ExtensionMethods;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components;

public class ImageSideComp : SidebarComponent
{
	XImageView _imageView;
    XAutoSizeTextView _textView;

    [Preserve]
    public ImageSideComp(SidebarComponentType sidebarComponentType, XPagesViewModel controlsViewModel, string imageResourceName, string text, int lineCount)
    : base(sidebarComponentType, controlsViewModel)
    {
        LineCount = lineCount;
        ImageResourceName = imageResourceName;
        Text = text;
        // The binding is added after ImageResourceName is assigned, so the direct call just after
        // it is what loads the first image.
        Bind(nameof(ImageResourceName), OnImageResourceNameChanged);
        OnImageResourceNameChanged();
    }

    /// <summary>
    /// Kept in the property store under its own name, and an empty string means no image.
    /// </summary>
    public string ImageResourceName
    {
		get => GetString("", nameof(ImageResourceName));
        set => Set(value, nameof(ImageResourceName));
	}

    public bool SupportTextOnRight
    {
        get => GetBool(false, nameof(SupportTextOnRight));
        set => Set(value, nameof(SupportTextOnRight));
    }

    /// <summary>
    /// The landscape test in OnTextChanged depends on ViewRect, so the caption layout is redone on
    /// every resize.
    /// </summary>
    public override void OnSizeChanged()
    {
        OnTextChanged();
        base.OnSizeChanged();
    }

	private void OnImageResourceNameChanged()
    {
        // A null or empty name only hides an existing image view and never creates one.
        if (string.IsNullOrEmpty(ImageResourceName))
        {
            if (_imageView != null)
                _imageView.Visible = false;
            return;
        }

        if (_imageView == null)
        {
            // Created once and reused; later name changes only swap the bitmap.
            _imageView = new XImageView { ScaleImage = 0.9f };
            SetCellView(0, 0, _imageView);
        }

        // GetType() is the runtime type, so the resource is looked up in the assembly of the
        // derived class (for example LogoSideComp), not necessarily this one.
        _imageView.Image = XBitmap.FromResource(GetType().Assembly, ImageResourceName);
        _imageView.Visible = true;
    }

    protected override void OnTextChanged()
    {
        base.OnTextChanged();

        // The cell, size and alignment changes below are grouped between SuspendLayout and
        // ResumeLayout.
        SuspendLayout(null);

        if (string.IsNullOrEmpty(Text))
        {
            if (_textView != null)
                _textView.Visible = false;
        }
        else
        {
            if (_textView == null)
            {
                _textView = NewAutoSizeTextView();
                _textView.WidthFillParent = true;
            }

            _textView.Text = Text;

            // Side-by-side layout: cell (1,0) is cleared first so the caption view is never placed
            // in two cells. Two equal columns hold image and text, and a row size of 0 leaves the
            // second row empty.
            if (SupportTextOnRight && ViewRect.IsLandscape())
            {
                SetCellView(1, 0, null);
                SetCellView(0, 1, _textView);
                SetColumnWidths(1, 1);
                SetRowHeights(3, 0);

                SetCellAlignment(0, 0, XContentAlignment.MiddleCenter);
                SetCellAlignment(0, 1, XContentAlignment.MiddleCenter);
            }
            else
            {
                // Stacked layout: the image is bottom-aligned and the text top-aligned, so with
                // rows sized 3 to 1 they meet across the row boundary.
                SetCellView(0, 1, null);
                SetCellView(1, 0, _textView);
                SetColumnWidths(1, 0);
                SetRowHeights(3, 1);

                SetCellAlignment(0, 0, XContentAlignment.BottomCenter);
                SetCellAlignment(1, 0, XContentAlignment.TopCenter);
            }

            _textView.Visible = true;
        }

        ResumeLayout(null);
    }
}
