/*
 * A flat, white, rounded menu button that places its icon to the right of its text and switches
 * between a plain icon and a warning icon, both loaded from embedded resources, according to
 * ShowWarningIcon.
 */
using System.Drawing;
using XLib.Drawing;
using XLib.Views;
using XLib;

namespace BrameVan.BlindsAreUp.Features.Seating.Views.Browser.SelectionDetails
{
	public class MenuButton : XCustomButton
	{
		public MenuButton(string text, System.Action clicked)
			: base(text, clicked)
		{
			GradientButton = false;
			ButtonColor = Color.White;
			BorderCornerRadius = 3;
			Padding = new XThickness(6, 3);
			ImageTextSpacing = 10;
			ImageAlignment = XContentAlignment.MiddleRight;

			// Ties the image to ShowWarningIcon, so each change reloads the matching embedded
			// icon.
			BindAndRunNow(nameof(ShowWarningIcon), OnShowWarningIconChanged);
		}

		public bool ShowWarningIcon
		{
			get => GetBool(false);
			set => Set(value);
		}

		private void OnShowWarningIconChanged()
		{
			if (ShowWarningIcon)
			{
				Image = XBitmap.FromResource(typeof(RalleDexApp).Assembly, "menu_warning.png");
			}
			else
			{
				Image = XBitmap.FromResource(typeof(RalleDexApp).Assembly, "menu.png");
			}
		}
	}
}
