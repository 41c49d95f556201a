/*
 * Draws the view's Text as a filled graphics path, with an optional outline stroke and an offset
 * black shadow, and while AutoSize is on chooses FontSize so the text fits the content area.
 * Property bindings, text and font changes, and layout all go through RecalcFontSize, which fits
 * the font, discards the cached path and invalidates. OnDraw then rebuilds the path through
 * CreateTextPath the next time it finds it null. Sizing uses a separate measurement copy of the
 * text (never empty, digits normalised), while drawing uses the real Text.
 */
using System;
using System.Linq;
using System.Drawing;
using XLib.Drawing;

namespace XLib.Views
{
    public class XTextView2 : XCustomView
    {
        public static readonly Color DefaultOutlineColor = Color.Gray;

        /// <summary>
        /// Defaults are assigned before the Bind calls register the change handlers. Every
        /// layout-affecting property is bound to RecalcFontSize so its change drops the cached
        /// path.
        /// </summary>
        public XTextView2(string text = "", bool autoSize = false)
        {
            Name = $"XTextView2#{ObjectId}";
            Text = text;
            PaddingAll = 0;
            AutoSize = autoSize;
            AutoSizeMinFontSize = 2;
            AutoSizeMaxFontSize = 250;
            TextAlign = XContentAlignment.MiddleCenter;
            OmitTopSpace = false;
            OmitDescentSpace = false;
            TextShadows = false;
            OutlineText = false;
            OutlineColor = DefaultOutlineColor;
            PaddingPct = XThickness.Empty;

            Bind("AutoSize", OnAutoSizeChanged);
            Bind("AutoSizeMinFontSize", RecalcFontSize);
            Bind("AutoSizeMaxFontSize", RecalcFontSize);
            Bind("TextAlign", RecalcFontSize);
            Bind("OmitTopSpace", RecalcFontSize);
            Bind("OmitDescentSpace", RecalcFontSize);
            Bind("TextShadows", RecalcFontSize);
            Bind("OutlineText", RecalcFontSize);
            // OutlineColor only needs a repaint, because OnDraw reads it each time it builds the
            // pen and it does not change path geometry.
            Bind("OutlineColor", Invalidate);
            Bind("PaddingPct", RecalcFontSize);
        }

        public bool AutoSize
        {
            get => GetBool(false);
            set => Set(value);
        }

        public float AutoSizeMinFontSize
        {
            get => GetFloat(0);
            set => Set(value);
        }

        public float AutoSizeMaxFontSize
        {
            get => GetFloat(0);
            set => Set(value);
        }

        public XContentAlignment TextAlign 
        { 
            get => Get<XContentAlignment>(); 
            set => Set(value); 
        }

        public bool OmitTopSpace
        {
            get => GetBool(false);
            set => Set(value);
        }

        public bool OmitDescentSpace
        {
            get => GetBool(false);
            set => Set(value);
        }

        public bool TextShadows
        {
            get => GetBool(false);
            set => Set(value);
        }

        public bool OutlineText
        {
            get => GetBool(false);
            set => Set(value);
        }

        public Color OutlineColor
        {
            get => Get<Color>();
            set => Set(value);
        }

        public XThickness PaddingPct
        {
            get => Get<XThickness>(XThickness.Empty); 
            set => Set(value); 
        }

        /// <summary>
        /// Searched with IndexOfAny and then replaced one by one when building the measurement
        /// text.
        /// </summary>
        static char[] Digits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        /// <summary>
        /// Measurement copy of Text, rebuilt in OnTextChanged; it holds at least one character so
        /// fitting and measuring always have a line height.
        /// </summary>
        string _textForMeasurement = "";
        /// <summary>
        /// Cached copy of Font that MeasureText resizes, so measuring never changes Font itself; it
        /// is replaced only when the font name differs.
        /// </summary>
        XFont _measureFont = null;
        /// <summary>
        /// Bold state last seen by OnFontChanged while AutoSize is on; CreateTextPath also uses it
        /// to pick the outline thickness.
        /// </summary>
        bool _boldText = false;

        /// <summary>
        /// Held true only while FontSize is being assigned, so any nested RecalcFontSize call
        /// returns at once.
        /// </summary>
        bool _inRecalcFontSize = false; // re-entrancy guard

        /// <summary>
        /// Per-line arrays, both null for single-line text. They always have the same line count,
        /// because the digit replacement never touches '\n'.
        /// </summary>
        string[] _textMultiLine = null;
        string[] _textForMeasurementMultiLine = null;

        Rectangle _textRect;
        /// <summary>
        /// Null means stale: OnDraw rebuilds it, together with _shadowPath, _textRect and
        /// _outlineSize, before painting.
        /// </summary>
        XGraphicsPath _textPath = null;
        XGraphicsPath _shadowPath = null;
        int _outlineSize;

        protected override void OnTextChanged()
        {
            // If there is no actual text, set a single space for measurement
            // so that we always have a valid "text height" to work with.
            if (string.IsNullOrEmpty(Text))
            {
                _textForMeasurement = " ";
            }
            else
            {
                _textForMeasurement = Text;
            }

            // Replace all digits with 8 (the tallest digit) for measurement.
            if (_textForMeasurement.IndexOfAny(Digits) >= 0)
            {
                foreach (char digit in Digits)
                {
                    if (_textForMeasurement.Contains(digit))
                    {
                        _textForMeasurement = _textForMeasurement.Replace(digit, '8');
                    }
                }
            }

            // Empty Text is measured as " ", which has no newline, so empty text is handled as a
            // single line.
            if (_textForMeasurement.Contains("\n"))
            {
                _textMultiLine = Text.Split('\n').ToArray();
                _textForMeasurementMultiLine = _textForMeasurement.Split('\n').ToArray();
            }
            else
            {
                _textMultiLine = null;
                _textForMeasurementMultiLine = null;
            }

            // Both branches refit the font and drop the path; only the fixed-size case also keeps
            // the base text measurement current.
            if (AutoSize)
            {
                RecalcFontSize(); // operates on text outline
            }
            else
            {
                RecalcFontSize(); // operates on text outline
                base.OnTextChanged(); // Keep default text measurement properties up to date.
            }
        }

        protected override void OnFontChanged()
        {
            // Under AutoSize, FontSize is produced by RecalcFontSize itself, so only a change in
            // bold state triggers a refit here; other font changes are ignored in this mode.
            if (AutoSize)
            {
                if (_boldText != BoldFont)
                {
                    // Recalculate the path now.
                    _boldText = BoldFont;
                    RecalcFontSize(); // operates on text outline
                }
            }
            else
            {
                RecalcFontSize(); // operates on text outline
            }
        }

        protected override Size LayoutContent(Rectangle bounds, bool measureOnly)
        {
            // When measuring, MeasureText returns the desired size. Otherwise the bounds are
            // shifted by DevicePadding and the font is refitted to them.
            if (measureOnly)
            {
                // Return desired size.
                return MeasureText(bounds.Width,
                                    bounds.Height,
                                    OmitTopSpace,
                                    OmitDescentSpace);
            }
            else
            {
                // We are being given our size: ContentRect.
                // Layout our content to match.

                // Set bounds into Padding and apply to size.
                bounds.Offset(DevicePadding.Left, DevicePadding.Top);
                // RecalcFontSize has up-to-date info about our Text, Padding, etc.
                // Adjust font size to fit our new bounds.
                RecalcFontSize(bounds);

                return bounds.Size;
            }
        }

        protected virtual void OnAutoSizeChanged()
        {
            if (!AutoSize)
            {
                // Turning AutoSize off restores DefaultFontSize, so a fitted size does not stay in
                // place.
                FontSize = DefaultFontSize;  // back to our default.
            }

            RecalcFontSize(); // operates on text outline
        }

        Size MeasureText(int availWidth, int availHeight, bool omitHeadSpace, bool omitDescentSpace)
        {
            if (_measureFont == null || _measureFont.Name != Font.Name)
            {
                _measureFont = new XFont(Font);
            }
            // Bold is copied on every call, because the cached font is replaced only when its name
            // changes.
            _measureFont.Bold = Font.Bold;

            // Padding percents
            float hpad = (PaddingPct.Horizontal / 100.0f);
            // Percent to fraction: a PaddingPct.Horizontal of 10 gives hpad 0.1, which
            // FontSizeToFit uses as padding.
            float vpad = (PaddingPct.Vertical / 100.0f);

            // Find best font size to fit the new metrics
            if (AutoSize)
            {
                _measureFont.Size = XGraphicsPath.FontSizeToFit(_textForMeasurement,
                                                                availWidth, availHeight,
                                                                Font,
                                                                AutoSizeMinFontSize,
                                                                AutoSizeMaxFontSize,
                                                                omitHeadSpace,
                                                                omitDescentSpace,
                                                                hpad, vpad);
            }
            else
            {
                // Restore original font
                _measureFont.Size = Font.Size;
            }

            // The result is capped by availWidth. Each omitted space is then removed with a
            // truncating cast, so a TopSpace of 5.7 removes 5 pixels.
            Size sz = XPlatform.MeasureText(_measureFont, _textForMeasurement, availWidth, false);

            if (omitHeadSpace)
            {
                sz.Height -= (int)(_measureFont.FontMetrics.TopSpace);
            }
            if (omitDescentSpace)
            {
                sz.Height -= (int)(_measureFont.FontMetrics.Descent);
            }

            return sz;
        }


        // Font size cannot exceed control height.
        // To reduce font size (relatively), we trim the space above and below the text.
        void RecalcFontSize()
        {
            RecalcFontSize(ContentRect);
        }

        void RecalcFontSize(Rectangle bounds)
        {
            // Must run on the UI thread, since it changes FontSize and invalidates the view.
            XLog.AssertOnUIThread();

            if (_inRecalcFontSize) return;

            // A zero or negative size returns before _textPath is cleared, so the last path stays
            // until a usable size arrives.
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                // This view is too small. Wait for a new size.
                return;
            }

            int availWidth = bounds.Width;
            int availHeight = bounds.Height;

            // Padding percents
            float hpad = (PaddingPct.Horizontal / 100.0f);
            float vpad = (PaddingPct.Vertical / 100.0f);


            // We can reduce the size of the outline text by throwing
            // away the space above and below the text when everything
            // does not fit...
            if (AutoSize)
            {
                _inRecalcFontSize = true;
                // Find best font size to fit the new metrics
                if (_textForMeasurementMultiLine == null)
                {
                    FontSize = XGraphicsPath.FontSizeToFit(_textForMeasurement,
                                                        availWidth, availHeight,
                                                        Font,
                                                        AutoSizeMinFontSize, AutoSizeMaxFontSize,
                                                        OmitTopSpace, OmitDescentSpace,
                                                        hpad, vpad);
                }
                else
                {
                    FontSize = XGraphicsPath.FontSizeToFit(_textForMeasurementMultiLine,
                                                        availWidth, availHeight,
                                                        Font,
                                                        AutoSizeMinFontSize, AutoSizeMaxFontSize,
                                                        OmitTopSpace, OmitDescentSpace,
                                                        hpad, vpad);
                }

                _inRecalcFontSize = false;
            }

            // This runs whether or not AutoSize is on, so any recalculation forces CreateTextPath
            // on the next draw.
            _textPath = null;
            Invalidate();
        }
        
        void CreateTextPath()
        {
            if (OutlineText)
            {
                // The thickness is a fraction of the font height, with a minimum of 1. For a
                // height of 50 it is 3 when bold and 1 otherwise; for a height of 20, non-bold,
                // 0.4 truncates to 0 and is raised to 1.
                float outlineSizePct = (_boldText ? 0.06f : 0.02f);
                _outlineSize = Math.Max(1, (int)(Font.Height * outlineSizePct));
            }
            else
            {
                _outlineSize = 0;
            }
            _textRect = ContentRect;
            // The rectangle starts TopSpace higher and grows by the same amount, so the glyphs'
            // top space falls above the content area. With a TopSpace of 8, Y drops by 8 and
            // Height grows by 8.
            if (OmitTopSpace)
            {
                int offset = (int)Font.FontMetrics.TopSpace;
                _textRect.Y -= offset;
                _textRect.Height += offset;
            }
            if (OmitDescentSpace)
            {
                // Only Height grows, so the descent area extends below the content rectangle.
                int offset = (int)Font.FontMetrics.Descent;
                _textRect.Height += offset;
            }

            float topPadPct = PaddingPct.Top / 100.0f;
            float botPadPct = PaddingPct.Bottom / 100.0f;
            // Top padding moves the rectangle down and shrinks it; bottom padding only shrinks it.
            // Zero padding skips the TextPadding calls.
            if (topPadPct > 0f)
            {
                int adjust = XGraphicsPath.TextPadding(Font, topPadPct);
                _textRect.Y += adjust;
                _textRect.Height -= adjust;
            }
            if (botPadPct > 0f)
            {
                int adjust = XGraphicsPath.TextPadding(Font, botPadPct);
                _textRect.Height -= adjust;
            }

            _textPath = XPlatform.NewGraphicsPath();

            string text = Text;

            // The path is built from the real Text lines, not the digit-normalised measurement
            // text.
            if (_textMultiLine != null)
            {
                _textPath.AddText(_textMultiLine, Font, _textRect, TextAlign);
            }
            else
            {
                _textPath.AddText(text, Font, _textRect, TextAlign);
            }

            if (TextShadows)
            {
                _shadowPath = XPlatform.NewGraphicsPath();
                Rectangle shadowRect = _textRect;
                // The shadow offset is 2% of the font height, rounded up: a height of 60 gives
                // 1.2, which becomes 2, or 4 when the text is outlined. The shadow is the same
                // text moved right and down by that amount.
                int StandardOffset = (int)Math.Ceiling(0.02f * Font.Height);
                // For some reason, the outline text needs more "offset" to show the shadow.
                if (OutlineText) StandardOffset *= 2;

                shadowRect.Offset(StandardOffset, StandardOffset);

                if (_textMultiLine != null)
                {
                    _shadowPath.AddText(_textMultiLine, Font, shadowRect, TextAlign);
                }
                else
                {
                    _shadowPath.AddText(text, Font, shadowRect, TextAlign);
                }
            }
            else
            {
                // Cleared so that OnDraw skips the shadow fill when TextShadows is off.
                _shadowPath = null;
            }
        }

        public override void OnDraw(XGraphics graphics)
        {
            // The base view is drawn first, so the text paints over it.
            base.OnDraw(graphics);

            if (_textPath == null)
            {
                CreateTextPath();
            }
            if (_textPath != null)
            {
                // The order sets the layering: the black shadow goes underneath, then the outline
                // stroke, and the foreground fill is drawn last on top of both.
                if (_shadowPath != null)
                {
                    graphics.FillPath(Color.Black, _shadowPath);
                }
                if (_outlineSize > 0)
                {
                    XPen outlinePen = new XPen(OutlineColor, _outlineSize);
                    graphics.DrawPath(outlinePen, _textPath);
                }
                graphics.FillPath(EffectiveForeColor, _textPath);
            }
        }
    }
}
