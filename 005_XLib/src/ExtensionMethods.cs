/*
 * Collects stateless helpers: rectangle geometry for placing content in a layout area (centering,
 * scaling, fit, fill and alignment), typed get/set wrappers over ISettings string storage, and
 * small conveniences for strings, collection-change events and dictionaries. The fit, fill and
 * stretch helpers work out a target size and then hand placement to CenterRectangle or
 * AlignContent, so the placement rules live in those two. Settings helpers store each value as one
 * string per key, and the getters return a caller default or an empty result when the value is
 * missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using XLib.Views;

namespace XLib
{
    //#############################################################################################
    //#############################################################################################

    using Color = System.Drawing.Color;
    using Rectangle = System.Drawing.Rectangle;

    public static class ExtensionMethods
    {
        /// <summary>
        /// Linear search over XUtils.NamedColors comparing packed ARGB values, so a colour built
        /// from numbers gets back its named equivalent. Returns the first match, or Color.Empty
        /// when none has the same ARGB.
        /// </summary>
        public static Color FindColorMatch(this Color color)
        {
            foreach (Color c in XUtils.NamedColors)
            {
                if (c.ToArgb() == color.ToArgb())
                {
                    return c;
                }
            }

            return Color.Empty;
        }


        /// <summary>
        /// Clamps a negative width or height to zero in place; the ref receiver means the caller's
        /// variable changes, while the position is left alone.
        /// </summary>
        public static void EnsureNonNegativeSize(this ref Rectangle r)
        {
            if (r.Width < 0)
            {
                r.Width = 0;
            }
            if (r.Height < 0)
            {
                r.Height = 0;
            }
        }

        public static bool IsLandscape(this Rectangle r)
        {
            return r.Width > r.Height;
        }
        public static bool IsPortrait(this Rectangle r)
        {
            return r.Width < r.Height;
        }
        public static bool IsSquare(this Rectangle r)
        {
            return r.Width == r.Height;
        }

        /// <summary>
        /// A square has no longer side, so the caller chooses its orientation, Vertical by default.
        /// </summary>
        public static XOrientation Orientation(this Rectangle r, XOrientation square = XOrientation.Vertical)
        {
            if (r.Width > r.Height)
            {
                return XOrientation.Horizontal;
            }
            else if (r.Width < r.Height)
            {
                return XOrientation.Vertical;
            }
            else
            {
                return square;
            }
        }

        public static bool HasUnconstrainedWidth(this Rectangle r) => XObject.IsUnconstrained(r.Width);

        public static bool HasUnconstrainedHeight(this Rectangle r) => XObject.IsUnconstrained(r.Height);

        //.........................................................................

        public static Rectangle CenterRectangle(this Rectangle r, System.Drawing.Size size)
        {
            // Integer division truncates, so an odd leftover puts the result one pixel nearer the
            // top-left, and a size larger than r gives a negative offset that centres the
            // overflow. Example: r (0,0,100,50) with 30x20 gives dx 35 and dy 15, so the result is
            // (35,15,30,20).
            var dx = (r.Width - size.Width) / 2;
            var dy = (r.Height - size.Height) / 2;
            return new Rectangle(r.X + dx, r.Y + dy, size.Width, size.Height);
        }
        public static Rectangle CenterRectangle(this Rectangle r, int width, int height)
        {
            var dx = (r.Width - width) / 2;
            var dy = (r.Height - height) / 2;
            return new Rectangle(r.X + dx, r.Y + dy, width, height);
        }

        /// <summary>
        /// Scales about r's centre. Example: 100x50 at 0.5 gives 50x25 at offset (25,12), because
        /// (50-25)/2 truncates.
        /// </summary>
        public static Rectangle ScaleRectangle(this Rectangle r, float scale)
        {
            var width = (int)(r.Width * scale);
            var height = (int)(r.Height * scale);
            return CenterRectangle(r, width, height);
        }
        public static Rectangle ScaleRectangle(this Rectangle r, float scaleWidth, float scaleHeight)
        {
            var width = (int)(r.Width * scaleWidth);
            var height = (int)(r.Height * scaleHeight);
            return CenterRectangle(r, width, height);
        }

        /// <summary>
        /// Takes the smaller of the two axis ratios, so the whole size fits inside r with its
        /// aspect ratio kept, then centres it. Example: r 200x100 and size 40x40 give ratios 5 and
        /// 2.5, so scale 2.5 yields 100x100 at x offset 50.
        /// </summary>
        public static Rectangle ScaleSizeToFit(this Rectangle r, System.Drawing.Size size)
        {
            // Fit within source rectangle

            var scaleWidth = (float)r.Width / size.Width;
            var scaleHeight = (float)r.Height / size.Height;
            var scale = Math.Min(scaleWidth, scaleHeight);

            var nw = (int)Math.Round(size.Width * scale);
            var nh = (int)Math.Round(size.Height * scale);

            return CenterRectangle(r, new System.Drawing.Size(nw, nh));
        }
        /// <summary>
        /// Same scaling as the centred overload, but placement follows align.
        /// </summary>
        public static Rectangle ScaleSizeToFit(this Rectangle r, System.Drawing.Size size, XContentAlignment align)
        {
            // Fit within source rectangle

            var scaleWidth = (float)r.Width / size.Width;
            var scaleHeight = (float)r.Height / size.Height;
            var scale = Math.Min(scaleWidth, scaleHeight);

            var nw = (int)Math.Round(size.Width * scale);
            var nh = (int)Math.Round(size.Height * scale);

            return AlignContent(r, new System.Drawing.Size(nw, nh), align);
        }

        public static Rectangle ScaleSizeToFill(this Rectangle r, System.Drawing.Size size)
        {
            return ScaleSizeToFill(r, size, XContentAlignment.Center);
        }
        /// <summary>
        /// Takes the larger ratio, so the content covers all of r and overflows on one axis.
        /// Example: r 200x100 and size 40x40 give scale 5 and a 200x200 result; with centre
        /// alignment y is r.Y - 50.
        /// </summary>
        public static Rectangle ScaleSizeToFill(this Rectangle r, System.Drawing.Size size, XContentAlignment align)
        {
            var scaleWidth = (float)r.Width / size.Width;
            var scaleHeight = (float)r.Height / size.Height;
            var scale = Math.Max(scaleWidth, scaleHeight);

            var nw = (int)Math.Round(size.Width * scale);
            var nh = (int)Math.Round(size.Height * scale);

            return AlignContent(r, new System.Drawing.Size(nw, nh), align);
        }

        /// <summary>
        /// Only the content's width and height matter; it is placed relative to r.
        /// </summary>
        public static Rectangle AlignContent(this Rectangle r, System.Drawing.Size cr, XContentAlignment a)
        {
            return AlignContent(r, new Rectangle(0, 0, cr.Width, cr.Height), a);
        }
        /// <summary>
        /// Each axis is handled on its own. Fill takes r's position and extent, Start aligns to r's
        /// left or top edge, End to its right or bottom edge, and any other value centres using
        /// truncating division. The content's own X and Y are ignored. Example: r (10,10,100,100)
        /// with content 40 wide and End gives x 70.
        /// </summary>
        public static Rectangle AlignContent(this Rectangle r, Rectangle cr, XContentAlignment a)
        {
            XLog.Assert(a.HorizontalAlignment != XAlignment.Default, nameof(AlignContent), nameof(AlignContent));
            XLog.Assert(a.VerticalAlignment != XAlignment.Default, nameof(AlignContent), nameof(AlignContent));

            int nx, ny, nw, nh;

            if (a.HorizontalAlignment == XAlignment.Fill)
            {
                nx = r.X;
                nw = r.Width;
            }
            else
            {
                nw = cr.Width;
                if (a.HorizontalAlignment == XAlignment.Start)
                {
                    nx = r.X;
                }
                else if (a.HorizontalAlignment == XAlignment.End)
                {
                    nx = r.Right - cr.Width;
                }
                else // Center
                {
                    nx = r.X + (r.Width - cr.Width) / 2;
                }

            }

            if (a.VerticalAlignment == XAlignment.Fill)
            {
                ny = r.Y;
                nh = r.Height;
            }
            else
            {
                nh = cr.Height;
                if (a.VerticalAlignment == XAlignment.Start)
                {
                    ny = r.Y;
                }
                else if (a.VerticalAlignment == XAlignment.End)
                {
                    ny = r.Bottom - cr.Height;
                }
                else // Center
                {
                    ny = r.Y + (r.Height - cr.Height) / 2;
                }
            }

            return new Rectangle(nx, ny, nw, nh);
        }

        /// <summary>
        /// Maps a stretch mode to a layout rule: None centres at natural size, Stretch returns r
        /// unchanged, and Fit and Fill defer to the scaling helpers. An unknown value is reported
        /// and r is returned.
        /// </summary>
        public static Rectangle StretchContent(this Rectangle r, System.Drawing.Size cr, XContentStretch st)
        {
            switch (st)
            {
                case XContentStretch.None:
                    return CenterRectangle(r, cr);

                case XContentStretch.Stretch:
                    return r;

                case XContentStretch.Fit:
                    return ScaleSizeToFit(r, cr);

                case XContentStretch.Fill:
                    return ScaleSizeToFill(r, cr);

                default:
                    XLog.InternalError($"Unsupported XContentStretch value: {st}");
                    return r;
            }
        }

        /// <summary>
        /// True floors the origin and ceils the far edges, giving the smallest integer rectangle
        /// that covers rect; false does the reverse, giving the largest integer rectangle inside
        /// it. Example: (1.5, 2.2, 3, 4) becomes (1,2,4,5) when true and (2,3,2,3) when false.
        /// </summary>
        public static Rectangle ToRectangle(this System.Drawing.RectangleF rect, bool stay_inside=true)
        {
            if (stay_inside)
            {
                var x = (int)Math.Floor(rect.X);
                var y = (int)Math.Floor(rect.Y);
                var width = (int)Math.Ceiling(rect.Right - x);
                var height = (int)Math.Ceiling(rect.Bottom - y);

                return new Rectangle(x, y, width, height);
            }
            else // Not Stay inside
            {
                var x = (int)Math.Ceiling(rect.X);
                var y = (int)Math.Ceiling(rect.Y);
                var width = (int)Math.Floor(rect.Right - x);
                var height = (int)Math.Floor(rect.Bottom - y);

                return new Rectangle(x, y, width, height);
            }
        }

        //.........................................................................

        public static System.Drawing.Size ScaleToFit(this System.Drawing.Size size, int maxWidth, int maxHeight)
        {
            // Fit within source rectangle

            var scaleWidth = (float)maxWidth / size.Width;
            var scaleHeight = (float)maxHeight / size.Height;
            // The smaller ratio keeps the aspect ratio within both limits. Example: 400x200 with
            // limits 100 and 100 gives ratios 0.25 and 0.5, so the result is 100x50.
            var scale = Math.Min(scaleWidth, scaleHeight);

            var nw = (int)Math.Round(size.Width * scale);
            var nh = (int)Math.Round(size.Height * scale);

            return new System.Drawing.Size(nw, nh);
        }

        //#############################################################################################
        //#############################################################################################

        //.........................................................................

        public static DateTime GetDate(this ISettings s, string key, DateTime defaultValue)
        {
            // A missing or empty value returns defaultValue; a stored string that fails ISO
            // parsing is logged and also yields defaultValue.
            try
            {
                var str = s.GetString(key);
                return string.IsNullOrEmpty(str) ? defaultValue : XUtils.FromIsoDate(str);
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                return defaultValue;
            }
        }
        public static void SetDate(this ISettings s, string key, DateTime value)
        {
            string str;
            // DateTime.MinValue is stored as an empty string, which GetDate reads back as its
            // default, so MinValue serves as "no date".
            if (value == DateTime.MinValue)
            {
                str = "";
            }
            else
            {
                str = XUtils.ToIsoDate(value);
            }

            s.SetString(key, str);
        }

        public static TEnum GetEnumValue<TEnum>(this ISettings s, string key, TEnum defaultValue) where TEnum : struct
        {
            var str = s.GetString(key);

            // Enum.TryParse also accepts numeric strings and comma-separated flag names, and this
            // overload is case-sensitive; SetEnumValue writes the name via ToString, so round
            // trips match.
            if (str != null && Enum.TryParse<TEnum>(str, out var result))
            {
                return result;
            }
            else
            {
                return defaultValue;
            }
        }

        public static void SetEnumValue<TEnum>(this ISettings s, string key, TEnum value) where TEnum : struct
        {
            s.SetString(key, value.ToString());
        }

        /// <summary>
        /// Never returns null: a null or empty value gives an empty list. Empty segments are kept,
        /// so "a||b" yields three entries with an empty middle one.
        /// </summary>
        public static List<string> GetStringList(this ISettings s, string key, char delimiter = '|')
        {
            List<string> result = null;

            var str = s.GetString(key);
            if (!string.IsNullOrEmpty(str))
            {
                result = new List<string>(str.Split(delimiter));
            }

            return result ?? new List<string>();
        }
        /// <summary>
        /// Entries that are not integers are skipped, so "1|x|3" yields [1, 3].
        /// </summary>
        public static List<int> GetIntList(this ISettings s, string key, char delimiter = '|')
        {
            var list = s.GetStringList(key, delimiter);
            if (list == null) return null;

            var result = new List<int>();

            foreach (var str in list)
            {
                if (int.TryParse(str, out int value))
                {
                    result.Add(value);
                }
            }

            return result;
        }

        /// <summary>
        /// A null list stores null; an empty list stores an empty string, which GetIntList reads
        /// back as an empty list.
        /// </summary>
        public static void SetIntList(this ISettings s, string key, List<int> value, char delimiter = '|')
        {
            string str = null;

            if (value != null)
            {
                str = string.Join(delimiter.ToString(), value);
            }

            s.SetString(key, str);
        }

        //.........................................................................

        public static string TruncateWithEllipsis(this string s, int max = 50, string remove = null)
        {
            // Null or empty strings come back unchanged. When remove is non-null, CRLF, CR and LF
            // are each replaced by '|' before measuring. Longer text is cut so that the total,
            // including "...", is exactly max. Example: max 10 on "Hello world!" gives "Hello
            // w...".
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }

            if (remove != null)
            {
                if (s.Contains("\r\n"))
                {
                    s = s.Replace("\r\n", "|");
                }
                if (s.Contains("\r"))
                {
                    s = s.Replace("\r", "|");
                }
                if (s.Contains("\n"))
                {
                    s = s.Replace("\n", "|");
                }
            }

            if (s.Length > max)
            {
                s = s.Substring(0, max - 3) + "...";
            }

            return s;
        }

        //.........................................................................

        public static int NewItemsCount(this NotifyCollectionChangedEventArgs e)
        {
            // A count is 0 when the event carries no list for it, as with the old items of an Add
            // or both lists of a Reset.
            if (e.NewItems != null)
            {
                return e.NewItems.Count;
            }
            else
            {
                return 0;
            }
        }
        public static int OldItemsCount(this NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                return e.OldItems.Count;
            }
            else
            {
                return 0;
            }
        }

        //.........................................................................

        public static bool TryGetValue<TKey, TValue>(this IDictionary<TKey, object> dict, TKey key,
            [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)] out TValue value) where TValue : class
        {
            // Returns false for a null dictionary, a missing key, a null stored value or a value
            // that is not a TValue, since 'as' yields null in each case.
            if (dict != null && dict.TryGetValue(key, out var _value))
            {
                value = _value as TValue;
            }
            else
            {
                value = default;
            }
            return value != null;
        }

        //#############################################################################################
        //#############################################################################################
    }

    //#############################################################################################
    //#############################################################################################

    //.................................................................................

    /// <summary>
    /// Indicates that the marked code is accessed dynamically and must be preserved.
    /// </summary>
    public sealed class PreserveAttribute : Attribute
    {
    }
}
