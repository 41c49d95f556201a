/*
 * A button whose colour, gradient, border and drawn icon all follow from its button type. The
 * constructor stores the initial type and applies its look directly. The ButtonType setter
 * reapplies the look only when the value actually changes, so repeated assignments such as the
 * start/pause toggle cost nothing.
 */
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.RunTourney.Controls
{
    public partial class XControlButton : XCustomButton
    {
        public XControlButton(
                        string text    , 
                        float fontSize , 
                        XButtonType buttonType)
        {
            Text       = text;
            FontSize   = fontSize;

            MarginsAll = 1;
            PaddingAll = 0;

            _buttonType = buttonType;

            OnButtonTypeChanged();
        }

        /// <summary>
        /// This property is write-only. Reads go through the backing field inside this class.
        /// </summary>
        public XButtonType ButtonType
        {
            set 
            {
                if (_buttonType != value)
                {
                    _buttonType = value;
                    OnButtonTypeChanged();
                }
            }
        }

        /// <summary>
        /// The whole visual update runs between SuspendLayout and ResumeLayout, so the five
        /// property assignments at the end are laid out once rather than one at a time.
        /// </summary>
        protected virtual void OnButtonTypeChanged()
        {
            SuspendLayout();

            // These defaults (the default button colour, a light grey border, a gradient fill, no
            // icon and top-centre alignment) stay in place for any setting that a branch below
            // does not override.
            var             color   = DefaultButtonColor;
            var        borderColor  = System.Drawing.Color.LightGray;
            var       gradientFill  = true;
            var   imageDrawMethod   = null as XViewDrawMethod;
            var      imageAlignment = XContentAlignment.TopCenter;

            if (_buttonType == default(XButtonType))
            {
                color             = DefaultButtonColor;
            }
            else if (_buttonType == XButtonType.Start)
            {
                color             = System.Drawing.Color.LimeGreen;
                imageDrawMethod   = XIconDrawMethods.DrawIconStart;
                // Only the Start, PrevNextMode and Reset branches set the font to bold.
                Font.Bold         = true;
            }
            else if (_buttonType == XButtonType.Pause)
            {
                color             = System.Drawing.Color.Gold;
                imageDrawMethod   = XIconDrawMethods.DrawIconPause;
            }
            else if (_buttonType == XButtonType.Prev)
            {
                color             = System.Drawing.Color.LightBlue;
                imageDrawMethod   = XIconDrawMethods.DrawIconPrev;
            }
            else if (_buttonType == XButtonType.Next)
            {
                color             = System.Drawing.Color.LightBlue;
                imageDrawMethod   = XIconDrawMethods.DrawIconNext;
            }
            else if (_buttonType == XButtonType.PrevNextMode)
            {
                color             = System.Drawing.Color.LightBlue;
                Font.Bold         = true;
            }
            else if (_buttonType == XButtonType.Reset)
            {
                color             = System.Drawing.Color.LightCoral;
                imageDrawMethod   = XIconDrawMethods.DrawIconReset;
                Font.Bold         = true;
            }
            else if (_buttonType == XButtonType.LevelLength)
            {
                color             = System.Drawing.Color.LightBlue;
            }
            else if (_buttonType == XButtonType.Schedule)
            {
                color             = System.Drawing.Color.LightBlue;
            }
            else if (_buttonType == XButtonType.Image)
            {
                // The Image type turns the gradient off and makes both the fill and the border
                // transparent, so only the content shows.
                gradientFill      = false;
                color             = System.Drawing.Color.Transparent;
                borderColor       = System.Drawing.Color.Transparent;
            }
            else
            {
                // An unrecognised type is logged as an internal error, and the button then keeps
                // the default look.
                XLog.InternalError("_buttonType {0}", _buttonType);
            }

            ButtonColor        = color;
            GradientButton     = gradientFill;
            ImageDrawMethod    = imageDrawMethod;
            ImageAlignment     = imageAlignment;
            ButtonBorderColor  = borderColor;

            ResumeLayout();
        }
    }
}
