/*
 * Before each layout with a constrained width, gives every child component horizontal padding
 * proportional to the sidebar's width, then runs the normal table layout.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using BrameVan.BlindsAreUp.Models.Sidebar;
using XLib;
using XLib.Drawing;
using XLib.Views;
using static XLib.XPlatform;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars
{
	/// <summary>
	/// A sidebar on the BlindsDisplay page which contains the visible SidebarComponents
	/// </summary>
	public partial class SidebarView : XTableLayoutView
	{

		protected override Size LayoutContent(Rectangle layoutRect, bool measureOnly)
		{
			if (!IsUnconstrained(layoutRect.Width))
			{
				try
				{
					// For example, a width of 1000 with device pixel scaling of 2 gives 1000/50/2
					// = 10 on each side.
					int paddingSize = (int)(layoutRect.Width / 50 / XPlatform.NativeViews.DevicePixelScaling);
					XThickness paddingThick = new XThickness(paddingSize, 0);

					// Each child is cast to SidebarComponent. A child of any other type throws,
					// which is logged, and the layout still goes ahead.
					foreach (var view in ChildViews)
					{
						((SidebarComponent)view).Padding = paddingThick;
					}
				}
				catch (Exception e)
				{
					XLog.Error(e);
				}
			}

			return base.LayoutContent(layoutRect, measureOnly);
		}
	}
}
