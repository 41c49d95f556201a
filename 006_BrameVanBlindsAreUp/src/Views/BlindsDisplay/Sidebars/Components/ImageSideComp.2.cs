/*
 * Lays out an optional image and an optional caption in a grid of cells. The image comes from an
 * embedded resource and always sits in cell (0,0). The caption goes beneath it, or beside it when
 * SupportTextOnRight is set and the view is landscape. Both views are created on first non-empty
 * use and only hidden when emptied. A size change re-runs the text layout because the orientation
 * may have flipped.
 */
using XLib;
using XLib.Views;
using XLib.Drawing;
using XPoker.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars.Components
{
    public partial class ImageSideComp : SidebarComponent
    {
        public string ImageResourceName
        {
            // Stored by name through GetString/Set, with an empty default that means no image.
            get { return GetString("", "ImageResourceName"); }
            set { Set(value, "ImageResourceName"); }
        }

        public bool SupportTextOnRight
        {
            get { return GetBool(false, "SupportTextOnRight"); }
            set { Set(value, "SupportTextOnRight"); }
        }

        public override void OnSizeChanged()
        {
            // Re-runs OnTextChanged, since the choice between layouts depends on ViewRect being
            // landscape.
            OnTextChanged();

            base.OnSizeChanged();
        }

        private void OnImageResourceNameChanged()
        {
            // An empty name hides any existing image view; none is created if a name was never
            // set.
            if (string.IsNullOrEmpty(ImageResourceName))
            {
                if (_imageView != null)
                {
                    _imageView.Visible = false;
                }
            }
            else
            {
                if (_imageView == null)
                {
                    _imageView = new XImageView();
                    _imageView.ScaleImage = 0.9f;
                    SetCellView(0, 0, _imageView);
                }

                // Loads the resource from the assembly of the runtime type, so a subclass in
                // another assembly reads its own resources.
                _imageView.Image = XBitmap.FromResource(GetType().Assembly, ImageResourceName);
                _imageView.Visible = true;
            }
        }

        protected override void OnTextChanged()
        {
            base.OnTextChanged();

            // Suspends layout so the cell, width and alignment changes below are applied together
            // at ResumeLayout.
            SuspendLayout(null);

            if (string.IsNullOrEmpty(Text))
            {
                if (_textView != null)
                {
                    _textView.Visible = false;
                }
            }
            else
            {
                if (_textView == null)
                {
                    _textView = NewAutoSizeTextView(null);
                    _textView.WidthFillParent = true;
                }

                _textView.Text = Text;

                if (SupportTextOnRight && ViewRect.IsLandscape())
                {
                    // Landscape layout - use two columns, one row
                    SetCellView(1, 0, null);
                    // Clears the cell the standard layout uses first, so the text view occupies
                    // only one cell.
                    SetCellView(0, 1, _textView);

                    SetColumnWidths(new float[] { 1f, 1f });
                    // A zero second row collapses it, leaving one row split evenly between image
                    // and text.
                    SetRowHeights(new float[] { 3f, 0f });

                    SetCellAlignment(0, 0, XContentAlignment.MiddleCenter);
                    SetCellAlignment(0, 1, XContentAlignment.MiddleCenter);
                }
                else
                {
                    // Standard layout - use one column, two rows
                    SetCellView(0, 1, null);
                    // Clears the landscape text cell first, so switching back from landscape does
                    // not leave the text in two places.
                    SetCellView(1, 0, _textView);

                    SetColumnWidths(new float[] { 1f, 0f });
                    // The zero second column collapses it; the image row gets three times the
                    // caption row's share of the height.
                    SetRowHeights(new float[] { 3f, 1f });

                    // Bottom and top alignment pull the image and caption toward their shared row
                    // boundary.
                    SetCellAlignment(0, 0, XContentAlignment.BottomCenter);
                    SetCellAlignment(1, 0, XContentAlignment.TopCenter);
                }

                _textView.Visible = true;
            }

            ResumeLayout(null);
        }
    }
}
