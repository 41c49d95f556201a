/*
 * Builds preconfigured XLib views so screens share one look: headings, dividers, text labels,
 * section layouts, numeric spinners, checkboxes, radio buttons, edit boxes and small image
 * buttons. Each factory creates a new view, sets its margins, padding, fonts and colors from the
 * shared Theme palette, and returns it, so the caller owns the view and may adjust it further.
 * Many overloads build on a simpler overload, then add a binding to an XObject property path or
 * switch a light divider to a dark one through the divider extension methods. Digit widths
 * measured once when the type initializes give numeric spinners a minimum content width chosen
 * from their maximum value.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp
{
    static public class Theme2
    {
        /// <summary>
        /// Measured once with the default font when the type initializes. The numeric spinners
        /// below use these widths as their minimum value width, so a spinner keeps its width as the
        /// digit count of its value changes.
        /// </summary>
        public static readonly int Width4Digits = XPlatform.MeasureText(XFont.DefaultFont, "9,999").Width;
        public static readonly int Width6Digits = XPlatform.MeasureText(XFont.DefaultFont, "999,999").Width;
        public static readonly int Width8Digits = XPlatform.MeasureText(XFont.DefaultFont, "99,999,999").Width;
        public static readonly int Width2Decimals = XPlatform.MeasureText(XFont.DefaultFont, ".99").Width;
        /// <summary>
        /// Left margin of buttons placed in text, the same as Text's left margin.
        /// </summary>
        public static readonly int ButtonIndent = 9;

        #region Text, labels, and dividers

        // ******************** Text, Labels, and Dividers **************************
        //

        static public XTextView PageTitle(string s)
        {
            // Fills the parent width and centers the title on the title background color.
            return new XTextView(s)
            {
                WidthFillParent = true,
                BackColor = Theme.ControlsTitleBackColor,
                ForeColor = Theme.ControlsTitleTextColor,
                TextAlign = XContentAlignment.MiddleCenter,
            };
        }

        /// <summary>
        /// Bold text with a small top margin, indented by its padding rather than by a margin.
        /// </summary>
        static public XTextView Heading(string s)
        {
            return new XTextView(s)
            {
                BoldFont = true,
                Margins = new XThickness(0,   6, 0,  0),
                Padding = new XThickness(12,  6),
            };
        }

        static public XTextView HeadingDivider(string s)
        {
            // A full-width bold heading with a 12-unit top margin. ApplyLightDivider adds a
            // one-pixel top border, so the heading also acts as a section separator.
            var xtv = new XTextView(s)
            {
                WidthFillParent = true,
                BoldFont = true,
                Margins = new XThickness(0,  12, 0,  0),
            };
            xtv.ApplyLightDivider();
            xtv.Padding = new XThickness(12, 6);
            return xtv;
        }

        static public XTextView HeadingDarkDivider(string s, int marginTop = 12)
        {
            // Starts from HeadingDivider, then replaces the top margin with marginTop.
            // ApplyDarkDivider keeps the same top border but switches it to the main border color.
            var xtv = HeadingDivider(s);
            xtv.WidthFillParent = true;
            xtv.BoldFont = true;
            xtv.Margins = new XThickness(0, marginTop, 0, 0);
            xtv.Padding = new XThickness(12, 6);
            xtv.ApplyDarkDivider();
            return xtv;
        }

        static public XCheckboxView CheckboxHeading(string s)
        {
            // The left padding of 9 matches ButtonIndent and Text's left margin, so the checkbox
            // lines up with body text.
            var xcbv = new XCheckboxView(s)
            {
                WidthFillParent = true,
                BoldFont = true,
                Margins = new XThickness(0,  0, 0,  0),
                Padding = new XThickness(9, 6),
            };
            return xcbv;
        }

        static public XCheckboxView CheckboxHeading(string s, XObject source, string path)
        {
            var xcbv = CheckboxHeading(s);
            // Binds the checkbox's Checked property two-way to the property at path on source.
            xcbv.BindToSource("Checked", source, path);
            return xcbv;
        }

        static public XCheckboxView CheckboxHeadingDivider(string s)
        {
            var xcbv = new XCheckboxView(s)
            {
                WidthFillParent = true,
                BoldFont = true,
                Margins = new XThickness(0, 12, 0, 0),
                Padding = new XThickness(9, 6),
            };
            xcbv.ApplyLightDivider();
            return xcbv;
        }

        static public XCheckboxView CheckboxHeadingDivider(string s, XObject source, string path)
        {
            var xcbv = CheckboxHeadingDivider(s);
            xcbv.BindToSource("Checked", source, path);
            return xcbv;
        }

        /// <summary>
        /// Unlike the two-argument overloads, binding is optional here and is added only when both
        /// source and path are given; if either is null the checkbox stays unbound.
        /// </summary>
        static public XCheckboxView CheckboxHeadingDarkDivider(string s, XObject source = null, string path = null)
        {
            var xcbv = CheckboxHeadingDivider(s);
            xcbv.ApplyDarkDivider();
            if (source != null && path != null)
            {
                xcbv.BindToSource("Checked", source, path);
            }
            return xcbv;
        }

        static public XView Divider(string s = null)
        {
            // A null label becomes a single space, so the text view still has content to lay out
            // and can carry the border.
            var xview = new XTextView(s ?? " ");
            xview.WidthFillParent = true;
            // With no label the font shrinks to size 1, leaving an almost zero-height view whose
            // top border draws a plain rule. With a label the text is indented 18 from the left.
            if (s == null)
                xview.FontSize = 1;
            else
                xview.Padding = xview.Padding.WithLeftSetTo(18);
            xview.Margins = new XThickness(0, 12, 0, 0);
            xview.ApplyLightDivider();
            return xview;
        }

        /// <summary>
        /// An empty full-width linear layout that draws only its top border. A value of -1 for
        /// either margin means 12, so Divider(0) gives top 0 and bottom 12, and Divider(-1, 4)
        /// gives top 12 and bottom 4.
        /// </summary>
        static public XView Divider(int topMargin, int bottomMargin = -1)
        {
            var xview = new XLinearLayoutView();
            xview.WidthFillParent = true;
            if (topMargin == -1)
                topMargin = 12;
            if (bottomMargin == -1)
                bottomMargin = 12;
            xview.Margins = new XThickness(0, topMargin, 0, bottomMargin);
            xview.ApplyLightDivider();
            return xview;
        }

        static public XView DarkDivider(string s = null)
        {
            // Same layout as Divider; only the border color changes to the main border color.
            var v = Divider(s);
            v.ApplyDarkDivider();
            return v;
        }

        static public XView DarkDivider(int topMargin, int bottomMargin = -1)
        {
            var v = Divider(topMargin, bottomMargin);
            v.ApplyDarkDivider();
            return v;
        }

        static public void ApplyLightDivider(this XView view)
        {
            // Replaces all existing borders with a single one-pixel top border, so any side or
            // bottom borders the view had are cleared.
            view.Borders = new XThickness(0, 1, 0, 0);
            view.BorderColor = Theme.LightBorderColor;
        }

        static public void ApplyLightDividerBelow(this XView view)
        {
            // Same as ApplyLightDivider but with the one-pixel line on the bottom edge.
            view.Borders = new XThickness(0, 0, 0, 1);
            view.BorderColor = Theme.LightBorderColor;
        }

        static public void ApplyDarkDivider(this XView view)
        {
            view.Borders = new XThickness(0, 1, 0, 0);
            view.BorderColor = Theme.MainBorderColor;
        }

        static public void RemoveDivider(this XView view)
        {
            // Clears every border but leaves BorderColor as it was, so a later Apply call shows
            // the new color.
            view.Borders = new XThickness(0, 0, 0, 0);
        }

        /// <summary>
        /// A size-1 space with zero padding and only a bottom border in the main color, so it
        /// renders as a thin closing rule placed marginTop below the content.
        /// </summary>
        static public XView EndOfPageBorder(int marginTop = 12)  // 12 usually is default
        {
            var xview = new XTextView(" ");
            xview.WidthFillParent = true;
            xview.FontSize = 1;
            xview.Margins = new XThickness(0, marginTop, 0, 0);
            xview.Borders = new XThickness(0, 0, 0, 1);
            xview.BorderColor = Theme.MainBorderColor;
            xview.PaddingAll = 0;
            return xview;
        }


        /// <summary>
        /// The title may be null; the bound overload below creates the heading without text and
        /// fills it through a binding.
        /// </summary>
        static public XView NewColumnHeading(string title = null)
        {
            var xview = new XTextView(title);
            xview.WidthFillParent = true;
            xview.BackColor = Theme.ExpandableTitleBackColor;
            xview.ForeColor = Theme.ExpandableTitleTextColor;
            xview.TextAlign = XContentAlignment.MiddleCenter;
            xview.Padding = new XThickness(9, 3);
            return xview;
        }

        static public XView NewColumnHeading(XObject source, string path)
        {
            XView xheading = NewColumnHeading();
            // The heading text follows the property at path on source.
            xheading.BindTextTo(source, path);
            return xheading;
        }

        static public XTextView Text(string s = null)
        {
            // The left margin of 9 equals ButtonIndent, so text and buttons placed in text share
            // one left edge.
            return new XTextView(s)
            {
                Margins = new XThickness(9, 0, 0, 0)
            };
        }

        static public XTextView CenterText(string s)
        {
            return new XTextView(s)
            {
                WidthFillParent = true,
                TextAlign = XContentAlignment.TopCenter,
            };
        }

        static public XTextView CenterErrorText(string error = "")
        {
            // A boxed, centered error message in monospace on white, framed by a one-pixel border
            // in the error color.
            var xtv = new XTextView(error)
            {
                WidthFillParent = true,
                TextAlign = XContentAlignment.TopCenter,
                ForeColor = Theme.ErrorTextColor,
                BackColor = System.Drawing.Color.White,
                BordersAll = 1,
                BorderColor = Theme.ErrorTextColor,
                PaddingAll = 12,
                FontName = XFont.GenericMonospaceName,
            };
            // Shrinks the font to 80% of the size the view has after the initializer above.
            xtv.FontSize = xtv.FontSize * 0.8f;
            return xtv;
        }

        static public XTextView ErrorLabel(XObject viewModel, string path)
        {
            var xtv = new XTextView();
            xtv.ForeColor = Theme.ErrorTextColor;
            // Error labels use a font at 80% of the default size.
            xtv.FontSize = xtv.FontSize * 0.8f;
            xtv.BindTextTo(viewModel, path);
            // Text and visibility are bound to the same path, so the label shows only while the
            // bound value is non-null and its string form is non-empty; clearing the message hides
            // it.
            xtv.BindVisibleTo(viewModel, path, t => !string.IsNullOrEmpty(t?.ToString()));
            return xtv;
        }

        static public XTextView LoadingMessage()
        {
            var xtv = CenterText("Loading...");
            // Adds 12 units of vertical margin around the centered loading text.
            xtv.Margins = new XThickness(0, 12);
            return xtv;
        }

        static public XTextView TextLine(string s = null)
        {
            // Like Text, with 3 units of padding on each side of the text.
            return new XTextView(s)
            {
                Margins = new XThickness(9, 0, 0, 0),
                Padding = new XThickness(3, 0, 3, 0),
            };
        }

        static public XTextView BoldText(string s = null)
        {
            return new XTextView(s)
            {
                Margins = new XThickness(9, 0, 0, 0),
                BoldFont = true,
            };
        }

        #endregion

        #region Layouts
        // ******************** Layouts **************************
        //

        static public XLinearLayoutView SectionLayout(int leftMargin = 0)
        {
            XLinearLayoutView xllv = new XLinearLayoutView();
            xllv.WidthFillParent = true;
            // The margin is applied only for a positive leftMargin; zero or a negative value
            // leaves the layout's default margins.
            if (leftMargin > 0)
                xllv.Margins = new XThickness(leftMargin, 0, 0, 0);
            return xllv;
        }


        static public XTableLayoutView SectionTable(int leftMargin = 0)
        {
            XTableLayoutView xtlv = new XTableLayoutView();
            xtlv.WidthFillParent = true;
            // Cells align to the top left by default, so cells of different heights in one row
            // line up at the top.
            xtlv.DefaultCellAlignment = XContentAlignment.TopLeft;
            xtlv.SetColumnWidths(new float[] { -2, -1 });
            if (leftMargin > 0)
                xtlv.Margins = new XThickness(leftMargin, 0, 0, 0);
            return xtlv;
        }


        static public XTableLayoutView SectionTable(XView leftView, XView rightView)
        {
            // Places leftView in row 0, column 0 and rightView in row 0, column 1 of a table with
            // no left margin.
            XTableLayoutView xtlv = SectionTable(0);
            xtlv.SetCellView(0, 0, leftView);
            xtlv.SetCellView(0, 1, rightView);
            return xtlv;
        }
        #endregion

        #region Various Inputs

        // ******************** NumericUpDown Controls **************************
        //

        static public XNumericUpDownInt NumericUpDownInt()
        {
            var xNumericUpDownInt = new XNumericUpDownInt();
            xNumericUpDownInt.Margins = new XThickness(18, 0, 0, 0);
            xNumericUpDownInt.Padding = new XThickness(3, 0, 0, 0);
            // Without a range set, the value area is sized for four digits.
            xNumericUpDownInt.ValueMinimumContentWidth = Width4Digits;
            return xNumericUpDownInt;
        }

        static public XNumericUpDownInt NumericUpDownInt(int minValue, int maxValue, int increment = 1, int[] valueList = null)
        {
            // Forwards to the full overload with no binding.
            return NumericUpDownInt(minValue, maxValue, increment, valueList, null, null);
        }

        static public XNumericUpDownInt NumericUpDownInt(int[] valueList, int value)
        {
            // The list overload sets the range first, so Value is assigned once MinValue and
            // MaxValue are already in place.
            var xNumericUpDownInt = NumericUpDownInt(valueList);
            xNumericUpDownInt.Value = value;
            return xNumericUpDownInt;
        }

        static public XNumericUpDownInt NumericUpDownInt(int[] valueList, XObject source = null, string path = null)
        {
            // On a null or empty list the failed assertion is logged and an unbound default
            // spinner is returned in place of a ranged one.
            if (!XLog.AssertArgumentNotNull(valueList, nameof(valueList), nameof(NumericUpDownInt)))
                return NumericUpDownInt();

            if (!XLog.Assert(valueList.Length > 0, nameof(NumericUpDownInt), nameof(NumericUpDownInt)))
                return NumericUpDownInt();

            // Min and max come from the first and last elements, so the list must be in ascending
            // order: {5, 10, 20} gives MinValue 5 and MaxValue 20.
            int minValue = valueList[0];
            int maxValue = valueList[valueList.Length - 1];
            int increment = 1;
            return NumericUpDownInt(minValue, maxValue, increment, valueList, source, path);
        }

        static public XNumericUpDownInt NumericUpDownInt(int minValue, int maxValue, int increment, XObject source, string path)
        {
            return NumericUpDownInt(minValue, maxValue, increment, null, source, path);
        }

        static public XNumericUpDownInt NumericUpDownInt(int minValue, int maxValue, int increment, int[] valueList, XObject source, string path)
        {
            var xNumericUpDownInt = new XNumericUpDownInt();
            xNumericUpDownInt.Margins = new XThickness(18, 0, 0, 0);
            xNumericUpDownInt.Padding = new XThickness(3, 0, 0, 0);
            xNumericUpDownInt.MinValue = minValue;
            xNumericUpDownInt.MaxValue = maxValue;
            xNumericUpDownInt.Increment = increment;
            if (valueList != null)
                xNumericUpDownInt.ValueList = valueList;
            // Width follows the maximum: for example, maxValue 50000 is above 9999 and at most
            // 999999, so the six-digit width is used.
            UpdateNumericValueMinimumContentWidth(xNumericUpDownInt, maxValue);

            // Binding is tried when either source or path is given. If only one of them is set,
            // the assertion logs the mismatch and the spinner is returned unbound.
            if (source != null || path != null)
            {
                if (!XLog.Assert(source != null && path != null, nameof(NumericUpDownInt), nameof(NumericUpDownInt)))
                    return xNumericUpDownInt;

                xNumericUpDownInt.BindToSource("Value", source, path);
            }
            return xNumericUpDownInt;
        }

        static public XNumericUpDownDecimal2 NumericUpDownMoneyInt(XDecimal2[] valueList, XObject source = null, string path = null)
        {
            // Same null and empty-list handling as the integer spinner: the failure is logged and
            // an unbound default money spinner is returned.
            if (!XLog.AssertArgumentNotNull(valueList, nameof(valueList), nameof(NumericUpDownMoneyInt)))
                return NumericUpDownMoneyInt();

            if (!XLog.Assert(valueList.Length > 0, nameof(NumericUpDownMoneyInt), nameof(NumericUpDownMoneyInt)))
                return NumericUpDownMoneyInt();

            // First and last list entries become the range, so the list must be ascending.
            var minValue = valueList[0];
            var maxValue = valueList[valueList.Length - 1];
            var increment = 1;
            return NumericUpDownMoneyInt(minValue, maxValue, increment, valueList, source, path);
        }

        static public XNumericUpDownDecimal2 NumericUpDownMoneyInt()
        {
            var xNumericUpDownMoney = new XNumericUpDownDecimal2();
            xNumericUpDownMoney.Margins = new XThickness(18, 0, 0, 0);
            xNumericUpDownMoney.Padding = new XThickness(3, 0, 0, 0);
            // A maximum of 0 falls in the first bracket, so a spinner with no range gets the
            // four-digit width.
            UpdateNumericValueMinimumContentWidth(xNumericUpDownMoney, 0);
            return xNumericUpDownMoney;
        }

        static public XNumericUpDownDecimal2 NumericUpDownMoneyInt(XDecimal2 minValue, XDecimal2 maxValue, XDecimal2 increment, XObject source, string path)
        {
            return NumericUpDownMoneyInt(minValue, maxValue, increment, null, source, path);
        }

        static public XNumericUpDownDecimal2 NumericUpDownMoneyInt(XDecimal2 minValue, XDecimal2 maxValue, XDecimal2 increment, XDecimal2[] valueList, XObject source, string path)
        {
            var xNumericUpDownMoney = new XNumericUpDownDecimal2();
            xNumericUpDownMoney.Margins = new XThickness(18, 0, 0, 0);
            xNumericUpDownMoney.Padding = new XThickness(3, 0, 0, 0);
            xNumericUpDownMoney.MinValue = minValue;
            xNumericUpDownMoney.MaxValue = maxValue;
            xNumericUpDownMoney.Increment = increment;
            if (valueList != null)
                xNumericUpDownMoney.ValueList = valueList;
            // The width is picked from maxValue through the money-specific overload below.
            UpdateNumericValueMinimumContentWidth(xNumericUpDownMoney, maxValue);

            if (source != null || path != null)
            {
                if (!XLog.Assert(source != null && path != null, nameof(NumericUpDownMoneyInt), nameof(NumericUpDownMoneyInt)))
                    return xNumericUpDownMoney;

                xNumericUpDownMoney.BindToSource("Value", source, path);
            }
            return xNumericUpDownMoney;
        }

        static private void UpdateNumericValueMinimumContentWidth(XNumericUpDownDecimal2 xNumericUpDownMoney, XDecimal2 maxValue)
        {
            int width;
            // XDecimal2 values are compared against whole-number thresholds: a maximum of 9999.00
            // gets the four-digit width, 12345.67 gets the six-digit width, and anything above
            // 999999 gets the eight-digit width, even when it has more digits than that.
            if (maxValue <= 9999)
                width = Width4Digits;
            else if (maxValue <= 999999)
                width = Width6Digits;
            else
                width = Width8Digits;
            xNumericUpDownMoney.ValueMinimumContentWidth = width;
        }

        static private void UpdateNumericValueMinimumContentWidth(XNumericUpDownInt xNum, int maxValue)
        {
            // Same brackets as the money overload: at most 9999 gives four digits, at most 999999
            // gives six, and larger values get the eight-digit width.
            if (maxValue <= 9999)
                xNum.ValueMinimumContentWidth = Width4Digits;
            else if (maxValue <= 999999)
                xNum.ValueMinimumContentWidth = Width6Digits;
            else
                xNum.ValueMinimumContentWidth = Width8Digits;
        }


        // ******************** CheckBox and RadioButton Controls **************************
        //

        static public XRadioButtonView RadioButton(string text)
        {
            // Radio buttons are indented 15 from the left, with 3 units of padding on the top,
            // right and bottom.
            return new XRadioButtonView(text)
            {
                Margins = new XThickness(15, 0, 0, 0),
                Padding = new XThickness(0, 3, 3, 3),
            };
        }

        static public XRadioButtonView RadioButton(string text, int leftMargin)
        {
            // Same padding as the default radio button, with a caller-chosen left indent.
            return new XRadioButtonView(text)
            {
                Margins = new XThickness(leftMargin, 0, 0, 0),
                Padding = new XThickness(0, 3, 3, 3),
            };
        }

        static public XCheckboxView Checkbox(string text, bool defaultValue = false)
        {
            // Indented 15 like the radio buttons; defaultValue sets the initial check state, which
            // is unchecked unless given.
            return new XCheckboxView(text)
            {
                Margins = new XThickness(15, 0, 0, 0),
                Padding = new XThickness(0, 3, 3, 3),
                Checked = defaultValue,
            };
        }

        static public XCheckboxView Checkbox(string text, XObject source, string path)
        {
            var xCheckboxView = new XCheckboxView(text)
            {
                Margins = new XThickness(15, 0, 0, 0),
                Padding = new XThickness(0, 3, 3, 3),
            };

            // Checked follows the property at path on source, so that property sets the initial
            // state.
            xCheckboxView.BindToSource("Checked", source, path);
            return xCheckboxView;
        }


        // Labels for editboxes, pickers, etc.
        //

        static public XTextView LinkLabel(string text, string url,
                                          int leftMargin = 18)
        {
            // Starts from Text, then moves the left edge from 9 to leftMargin (default 18) and
            // colors the text blue.
            var link = Text(text);
            link.ForeColor = System.Drawing.Color.Blue;
            link.Margins = link.Margins.WithLeftSetTo(leftMargin);
            // Clicking opens url in the platform's default app. Any exception is logged and not
            // rethrown, so a bad link does not escape the click handler.
            link.Click += (s, e) =>
            {
                try
                {
                    XPlatform.Native.OpenWithDefaultApp(url);
                }
                catch (Exception ex)
                {
                    XLog.Error(ex);
                }
            };
            return link;
        }


        static public XTextEditView EditBox(XObject source = null, string path = null)
        {
            // A full-width single-line editor on white with a one-pixel border, indented 18 on the
            // left, with 9 on the right and bottom.
            var xEditView = new XTextEditView();
            xEditView.WidthFillParent = true;
            xEditView.SingleLine = true;
            xEditView.WordWrap = true;
            xEditView.Margins = new XThickness(18, 0, 9, 9);
            xEditView.BackColor = System.Drawing.Color.White;
            xEditView.PaddingAll = 3;
            xEditView.BordersAll = 1;

            // The Text binding is added only when both source and path are given; otherwise the
            // editor is unbound.
            if (source != null && path != null)
            {
                xEditView.BindToSource("Text", source, path);
            }
            return xEditView;
        }
        #endregion


        #region 2 UI Elements Class Functions
        // ******************** 2 UI Elements Class Functions ********************
        //

        static public XTextView ItemHeading(string s = "")
        {
            // Bold item title with a 6-unit top margin and 12 units of horizontal padding.
            return new XTextView(s)
            {
                Margins = new XThickness(0, 6, 0, 0),
                Padding = new XThickness(12, 3),
                BoldFont = true,
            };
        }

        static public XTextView ItemHeading(XObject source, string path, Func<object, object> formatter = null)
        {
            // The text starts empty and then follows the bound path; the optional formatter
            // converts the bound value before display.
            XTextView xtv = ItemHeading("");
            xtv.BindTextTo(source, path, formatter);
            return xtv;
        }

        static public XTextView ItemSmallText(string s = "")
        {
            var xtv = new XTextView(s);
            // Secondary item text at 90% of the default font size, indented by 12 units of left
            // padding to line up with ItemHeading.
            xtv.FontSize = xtv.FontSize * 0.9f;
            xtv.Margins = new XThickness(0);
            xtv.Padding = new XThickness(12, 0, 3, 0);
            return xtv;
        }
        static public XTextView ItemSmallText(XObject source, string path, Func<object, object> formatter = null)
        {
            // Same as ItemHeading's bound overload: the text comes from the binding, passed
            // through formatter when one is given.
            XTextView xtv = ItemSmallText("");
            xtv.BindTextTo(source, path, formatter);
            return xtv;
        }

        static public XView MiniHelpButton(Action onClick = null)
        {
            XCustomButton2 xbtn = new XCustomButton2();
            // Loads the help icon from an embedded resource in the assembly that defines the app
            // type.
            xbtn.Image = XBitmap.FromResource(typeof(RalleDexApp).Assembly, "ic_help_outline_black_36dp.png");
            xbtn.ImagePadding = new XThickness(0);
            xbtn.PaddingAll = 0;
            xbtn.GradientButton = false;
            xbtn.BordersAll = 0;
            // The icon is a square twice the default character height; with a character height of
            // 14 it is 28 by 28.
            int size = XFont.DefaultFont.CharHeight * 2;
            xbtn.ImageSize = new Size(size, size);
            // The click handler is attached only when onClick is given; otherwise the button only
            // shows the icon.
            if (onClick != null)
                xbtn.Click += (s, e) => onClick();
            return xbtn;
        }

        static public XView MiniHelpButtonWithMessageBox(string helpText, string caption)
        {
            // A help button whose click shows helpText in a message box titled caption.
            return MiniHelpButton(() =>
                XMessageBox.ShowMessage(helpText, caption));
        }

        static public XCustomButton NewFlatButton(string s = "", Action action = null)
        {
            // A non-gradient white button with slightly rounded corners; action, when given, is
            // passed to the button's constructor.
            return new XCustomButton(s, action)
            {
                GradientButton = false,
                Padding = new XThickness(9, 3),
                ButtonColor = System.Drawing.Color.White,
                BorderCornerRadius = 3,
            };
        }

        static public XCustomButton NewEditButton(Action action = null)
        {
            // An image-only button using the edit icon, with 6 units of margin, padding and corner
            // radius.
            return new XCustomButton("", action)
            {
                GradientButton = false,
                Image = XBitmap.FromResource(typeof(RalleDexApp).Assembly, "ic_edit_black_36dp.png"),
                MarginsAll = 6,
                PaddingAll = 6,
                BorderCornerRadius = 6,
            };
        }

        static public XCustomButton NewSelectSeatButton()
        {
            // Starts from the flat button, then restores the default button color in place of
            // white and adds the seat image with tighter padding.
            var xcb = NewFlatButton();
            xcb.ButtonColor = XCustomButton.DefaultButtonColor;
            xcb.Image = XBitmap.FromResource(typeof(RalleDexApp).Assembly, "seat.png");
            xcb.Padding = new XThickness(6, 3);
            return xcb;
        }
        #endregion
    }
}
