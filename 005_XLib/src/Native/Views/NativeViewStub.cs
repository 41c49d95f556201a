/*
 * Provides a placeholder INativeView that keeps the XView it is given but never uses it. ViewRect
 * only stores its value. Layout, focus and invalidate calls do nothing, the preferred size is
 * Size.Empty, and the async bitmap call wraps the same XPlatform.NewBitmap result in a completed
 * task.
 */
using System.Drawing;
using System.Threading.Tasks;
using XLib.Drawing;
using XLib.Views;

namespace XLib.Native.Views
{
    public class NativeViewStub : INativeView
    {
        private XView _xView;

        public NativeViewStub(XView xView)
        {
            _xView = xView;
        }

        public Rectangle ViewRect { get; set; }

        public Size GetPreferredContentSize(Size maxContentSize) { return Size.Empty; }
        public XBitmap ToBitmap() { return XPlatform.NewBitmap(); }
        public Task<XBitmap> ToBitmapAsync() { return Task.FromResult(XPlatform.NewBitmap()); }

        public void SuspendLayout() { }
        public void ResumeLayout() { }

        public void Invalidate() { }

        public void Focus() { }
        public void BringToFront() { }

        public bool SupportsPadding => false;
        public void OnContentRectChanged() { }
    }
}
