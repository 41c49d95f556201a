/*
 * Button whose colour, gradient, border, icon and icon position come from its XButtonType. Both
 * constructors and the ButtonType setter call OnButtonTypeChanged. That method picks the values
 * for the current type and applies them together between SuspendLayout and ResumeLayout.
 */
using XLib;
using XLib.Views;
using XLib.Drawing;
using System.Drawing;

namespace BrameVan.BlindsAreUp.Views.Controls
{
	public partial class XControlButton : XCustomButton
	{
		/// <summary>
		/// Keeps the default font size; the other constructors set it.
		/// </summary>
		public XControlButton(string text)
		{
			Text = text;
			_buttonType = XButtonType.Normal;
			// Applies the Normal look right away.
			OnButtonTypeChanged();
		}

		public XControlButton(string text, float fontSize)
			: this(text, fontSize, XButtonType.Normal)
		{
		}

		public XControlButton(string text, float fontSize, XButtonType buttonType)
		{
			Text = text;
			FontSize = fontSize;
			_buttonType = buttonType;
			OnButtonTypeChanged();
		}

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

		protected virtual void OnButtonTypeChanged()
		{
			SuspendLayout();

			Color buttonBackColor;
			// Defaults for every type: light-gray border, gradient on, no icon, icon at top
			// centre. The branches below override only what differs.
			Color buttonBorderColor = Color.LightGray;

			bool gradientButton = true;

			XViewDrawMethod imageDrawMethod = null;
			XContentAlignment imageAlignment = XContentAlignment.TopCenter;

			if (_buttonType == XButtonType.Normal)
			{
				buttonBackColor = DefaultButtonColor;

			}
			else if (_buttonType == XButtonType.Start)
			{
				buttonBackColor = Color.LimeGreen;
				imageDrawMethod = XIconDrawMethods.DrawIconStart;

			}
			else if (_buttonType == XButtonType.Pause)
			{
				buttonBackColor = Color.Gold;
				imageDrawMethod = XIconDrawMethods.DrawIconPause;

			}
			else if (_buttonType == XButtonType.Prev)
			{
				buttonBackColor = Color.LightBlue;
				imageDrawMethod = XIconDrawMethods.DrawIconPrev;

			}
			else if (_buttonType == XButtonType.Next)
			{
				buttonBackColor = Color.LightBlue;
				imageDrawMethod = XIconDrawMethods.DrawIconNext;
			}
			else if (_buttonType == XButtonType.PrevNextMode)
			{
				buttonBackColor = Color.LightBlue;
				// This type gets a bold font instead of an icon; the font is changed directly
				// rather than through the values applied at the end.
				Font.Bold = true;
			}
			else if (_buttonType == XButtonType.Reset)
			{
				buttonBackColor = Color.LightCoral;
				imageDrawMethod = XIconDrawMethods.DrawIconReset;
				// Only the reset button puts its icon on the left.
				imageAlignment = XContentAlignment.MiddleLeft;

			}
			else if (_buttonType == XButtonType.LevelLength)
			{
				buttonBackColor = Color.LightBlue;

			}
			else if (_buttonType == XButtonType.Schedule)
			{
				buttonBackColor = Color.LightBlue;

			}
			else if (_buttonType == XButtonType.Image)
			{
				// An image button draws no gradient, background or border, so only its image
				// shows.
				gradientButton = false;

				buttonBackColor = Color.Transparent;
				buttonBorderColor = Color.Transparent;
			}
			else
			{
				// An unhandled type is logged and falls back to the normal colour with the
				// defaults.
				XLog.InternalError("_buttonType {0}", _buttonType);
				buttonBackColor = DefaultButtonColor;
			}

			ButtonColor = buttonBackColor;
			GradientButton = gradientButton;
			ImageDrawMethod = imageDrawMethod;
			ImageAlignment = imageAlignment;
			ButtonBorderColor = buttonBorderColor;

			ResumeLayout();
		}
	}
}
