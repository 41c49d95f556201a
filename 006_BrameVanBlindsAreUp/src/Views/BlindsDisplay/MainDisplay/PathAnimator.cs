/*
 * Scrolls a vector path upward inside a view on a timer, filling it with the view's foreground
 * color and optionally outlining it. A System.Threading.Timer callback changes a shared vertical
 * offset and invalidates the view. OnDraw reads that offset, moves the path by it, paints, and
 * then moves it back. When Wrap is on, OnDraw also paints a second copy just below the first, so
 * the scroll looks continuous. Ticks do nothing until StartAnimation runs, and StopAnimation
 * resets the offset.
 */
using System.Threading;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.MainDisplay
{
    public class PathAnimator : XCustomView
    {
        /// <summary>
        /// Created with only a callback, so it has no schedule and fires nothing until
        /// StartAnimation or AnimationInterval calls Change.
        /// </summary>
        Timer _animationTimer;

        XGraphicsPath _path;

        /// <summary>
        /// Current upward shift in pixels, written on the timer thread and read in OnDraw.
        /// </summary>
        int _yOffset;

        int _outlineSize;
        XPen _outlinePen;

        /// <summary>
        /// Milliseconds between ticks, used as both the due time and the period.
        /// </summary>
        int _animationInterval = 100;

        public bool Wrap { get; set; } = true;

        public PathAnimator()
            : base()
        {
            _animationTimer = new Timer(OnAnimationCallback);
        }

        public XGraphicsPath GraphicsPath
        {
            get { return _path; }
            set
            {
                _path = value;
                Invalidate();
            }
        }

        public int YDelta { get; set; }

        public bool IsAnimating { get; private set; }

        public int OutlineSize
        {
            get { return _outlineSize; }
            set
            {
                // Returning when the size is unchanged avoids building a new pen and redrawing for
                // nothing.
                if ( _outlineSize == value )
                {
                    return;
                }
                _outlineSize = value;
                // A size of zero or less removes the outline, and OnDraw skips DrawPath while the
                // pen is null.
                if ( _outlineSize <= 0 )
                {
                    _outlinePen = null;
                }
                else
                {
                    _outlinePen = new XPen(System.Drawing.Color.FromArgb(200, System.Drawing.Color.Gray), _outlineSize);
                }

                Invalidate();
            }
        }

        public int AnimationInterval
        {
            get { return _animationInterval; }
            set
            {
                _animationInterval = value;
                // While stopped, the new interval is only stored and takes effect at the next
                // StartAnimation.
                if ( IsAnimating )
                {
                    _animationTimer.Change(_animationInterval, _animationInterval);
                }
            }
        }

        public void StartAnimation()
        {
            if ( IsAnimating )
            {
                return;
            }

            IsAnimating = true;
            _animationTimer.Change(_animationInterval, _animationInterval);

            Invalidate();
        }

        public void StopAnimation()
        {
            if ( !IsAnimating )
            {
                return;
            }

            IsAnimating = false;
            // An infinite due time and period suspend the timer without disposing it, so
            // StartAnimation can resume it later.
            _animationTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            // Resetting the offset redraws the path at its resting position.
            _yOffset = 0;
            Invalidate();
        }

        void OnAnimationCallback(object state)
        {
            // Checking IsAnimating here drops a tick that was already queued when StopAnimation
            // ran.
            if ( !IsAnimating || _path == null || YDelta == 0 )
            {
                return;
            }

            // Example: with a path bottom of 300 and a YDelta of 10, the offset steps 0, -10, …
            // -300, then -310. That is below -300, so it becomes -10, and scrolling continues by
            // exactly one path height.
            _yOffset -= YDelta;
            var boundsBottom = (int)_path.BoundsBottom;
            if ( _yOffset < -boundsBottom )
            {
                _yOffset += boundsBottom;
            }

            Invalidate();
        }

        public override void OnDraw(XGraphics g)
        {
            base.OnDraw(g);

            // Fields are copied into locals because the timer thread may change them during the
            // draw. The same yOffset must shift and then unshift the path, or the path would
            // drift.
            var path = _path;
            if ( path != null )
            {
                var yOffset = _yOffset;
                var outlinePen = _outlinePen;

                if ( yOffset != 0 )
                {
                    // The path object is moved in place and restored afterwards, so its
                    // coordinates are offset only while drawing.
                    path.Offset(0, yOffset);
                }
                if ( outlinePen != null )
                {
                    g.DrawPath(outlinePen, path);
                }
                g.FillPath(ForeColor, path);
                if ( yOffset != 0 )
                {
                    path.Offset(0, -yOffset);
                }

                if ( Wrap )
                {
                    // The wrapped copy starts where the shifted first copy ends. For example, a
                    // bottom of 300 and an offset of -100 place it at 200, and it is drawn only if
                    // 200 is less than the content height.
                    var curTopY = (int)path.BoundsBottom + yOffset;
                    var viewHeight = ContentRect.Height;
                    if ( curTopY < viewHeight )
                    {
                        path.Offset(0, curTopY);
                        if ( outlinePen != null )
                        {
                            g.DrawPath(outlinePen, path);
                        }
                        g.FillPath(ForeColor, path);
                        path.Offset(0, -curTopY);
                    }
                }
            }
        }
    }
}
