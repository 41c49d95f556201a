/*
 * Styles a custom button by its XButtonType, choosing its colour, gradient, border, drawn icon and
 * bold font. The constructor stores the type and applies the style once. The ButtonType setter
 * re-applies the style only when the value actually changes, which lets one button switch between
 * styles such as Start and Pause.
 */
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.RunTourney
{
    public partial class XControlButton : XCustomButton
    {
        public XControlButton(string text, float fontSize, XButtonType buttonType)
        {
            Text = text;
            FontSize = fontSize;
            this.MarginsAll = 1;
            this.PaddingAll = 0;
            this._buttonType = buttonType;
            OnButtonTypeChanged();
        }
        /// <summary>
        /// The property is write-only; setting the same type again skips the restyle.
        /// </summary>
        public XControlButton.XButtonType ButtonType { set {
                if (this._buttonType != value)
                {
                    this._buttonType = value;
                    OnButtonTypeChanged();
                }
            } }
        /// <summary>
        /// The defaults are a light gray border, a gradient, no icon and top-centred image
        /// alignment, and each branch overrides only what its type needs. The branches only ever
        /// set Font.Bold to true and none clears it, so a bold Start button stays bold after it is
        /// switched to Pause.
        /// </summary>
        protected virtual void OnButtonTypeChanged()
        {
            SuspendLayout();
            System.Drawing.Color buttonColour;
            System.Drawing.Color borderColor = System.Drawing.Color.LightGray;
            bool gradientEnabled = true;
            XViewDrawMethod imageDrawMethod = null;
            XContentAlignment imageAlignment = XContentAlignment.TopCenter;
            if (this._buttonType == XButtonType.None)
            {
                buttonColour = XCustomButton.DefaultButtonColor;
            }
            else if (this._buttonType == XButtonType.Start)
            {
                buttonColour = System.Drawing.Color.LimeGreen;
                imageDrawMethod = XIconDrawMethods.DrawIconStart;
                this.Font.Bold = true;
            }
            else if (this._buttonType == XButtonType.Pause)
            {
                buttonColour = System.Drawing.Color.Gold;
                imageDrawMethod = XIconDrawMethods.DrawIconPause;
            }
            else if (this._buttonType == XButtonType.Prev)
            {
                buttonColour = System.Drawing.Color.LightBlue;
                imageDrawMethod = XIconDrawMethods.DrawIconPrev;
            }
            else if (this._buttonType == XButtonType.Next)
            {
                buttonColour = System.Drawing.Color.LightBlue;
                imageDrawMethod = XIconDrawMethods.DrawIconNext;
            }
            else if (this._buttonType == XButtonType.PrevNextMode)
            {
                buttonColour = System.Drawing.Color.LightBlue;
                this.Font.Bold = true;
            }
            else if (this._buttonType == XButtonType.Reset)
            {
                buttonColour = System.Drawing.Color.LightCoral;
                imageDrawMethod = XIconDrawMethods.DrawIconReset;
                this.Font.Bold = true;
            }
            else if (this._buttonType == XButtonType.LevelLength)
            {
                buttonColour = System.Drawing.Color.LightBlue;
            }
            else if (this._buttonType == XButtonType.Schedule)
            {
                buttonColour = System.Drawing.Color.LightBlue;
            }
            else if (this._buttonType == XButtonType.Image)
            {
                // The Image type turns off the gradient and makes both the fill and the border
                // transparent, so only the button's content shows.
                gradientEnabled = false;
                buttonColour = System.Drawing.Color.Transparent;
                borderColor = System.Drawing.Color.Transparent;
            }
            else
            {
                // An unrecognised type is logged as an internal error and falls back to the
                // default colour.
                XLog.InternalError("_buttonType {0}", this._buttonType);
                buttonColour = XCustomButton.DefaultButtonColor;
            }
            // All style properties are applied together inside the suspended layout, so they
            // produce a single layout pass.
            ButtonColor = buttonColour;
            GradientButton = gradientEnabled;
            ImageDrawMethod = imageDrawMethod;
            ImageAlignment = imageAlignment;
            ButtonBorderColor = borderColor;
            ResumeLayout();
        }
    }
}
