/*
 * Chip display for a summary strip. Chips are capped at 1.8 default font heights and the view at
 * two chip rows, and with FixedHeight on, dry-run measuring reports a fixed height.
 */
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Chips
{
	public partial class XChipsDisplaySummaryView : XChipsDisplayView
	{
		private bool _fixedHeight;

		public XChipsDisplaySummaryView()
		{
			Margins = new XThickness(9, 0);
			MaxChipSize = (int)(XFont.DefaultFont.Height * 1.8f);
			MaximumViewHeight = MaxChipSize * 2;
		}

		public bool FixedHeight
		{
			get => _fixedHeight;
			set
			{
				_fixedHeight = value;
				this.RequiresLayout();
			}
		}

		protected override void OnChildViewsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			base.OnChildViewsChanged(sender, e);
			this.RequiresLayout();
		}

		protected override Size LayoutContent(Rectangle viewRect, bool dryRun)
		{
			if (_fixedHeight && dryRun)
			{
				// A MaxChipSize of 36 gives 54, halved to 27 when the device is horizontal. The
				// base layout is measured inside that height, and its width is kept.
				var height = (int)(MaxChipSize * 1.5);

				if (XPlatform.DeviceOrientation == XOrientation.Horizontal) height /= 2;

				viewRect.Height = height;

				var size = base.LayoutContent(viewRect, dryRun);
				size.Height = height;

				return size;
			}
			else
			{
				return base.LayoutContent(viewRect, dryRun);
			}
		}
	}
}
