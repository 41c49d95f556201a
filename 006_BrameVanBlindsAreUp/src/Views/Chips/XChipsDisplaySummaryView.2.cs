/*
 * Chip display variant with a smaller maximum chip size and an optional fixed height. When
 * FixedHeight is set, measure passes use a height of 1.5 × MaxChipSize, halved in horizontal
 * orientation, and report that height whatever the base layout returns.
 */
using System.Collections.Specialized;

using Common.Lang.CSharp.ExtensionMethods;
using XLib;
using XLib.Drawing;
using XLib.Drawing.XGraphics;
using System.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Chips
{
	public partial class XChipsDisplaySummaryView : XChipsDisplayView
	{
		//Constructor
		public XChipsDisplaySummaryView()
		{
			Margins = new XThickness(9, 0);
			// Chips max out at 1.8 × the default font height, and the view at twice that.
			MaxChipSize = (int)(XFont.DefaultFont.Height * 1.8F);
			MaximumViewHeight = MaxChipSize * 2;
		}

		//Properties
		public bool FixedHeight
		{
			set
			{
				_fixedHeight = value;
				RequiresLayout();
			}
		}

		//Event handlers
		protected override void OnChildViewsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			base.OnChildViewsChanged(sender, e);
			// Adding or removing chips changes the measured size, so layout is requested again.
			RequiresLayout();
		}

		protected override Size LayoutContent(Rectangle availableContentRect, bool measureOnly)
		{
			if(_fixedHeight && measureOnly)
			{
				// With a default font height of 20, MaxChipSize is 36 and this gives 54, or 27
				// when horizontal.
				int height = (int) (MaxChipSize * 1.5);

				if(XPlatform.DeviceOrientation == XOrientation.Horizontal)
				{
					height /= 2;
				}

				availableContentRect.Height = height;
				Size size = base.LayoutContent(availableContentRect, measureOnly);
				// The reported height is forced to the fixed value regardless of what the base
				// measured.
				size.Height = height;
				return size;
			}
			else
			{
				return base.LayoutContent(availableContentRect, measureOnly);
			}
		}
	}
}
