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

		public SidebarView(SidebarPosition sidebarPosition)
		{
			SidebarPosition = sidebarPosition;

			Theme.ColorsChanged += OnThemeColorsChanged;

			// Column width -2 is a layout size mode, not a pixel width.
			SetColumnWidth(0, -2);
			Padding = new XThickness(6, 0);

			// Stays hidden until UpdateSidebarComponentsNow finds a component that enables sidebar
			// visibility.
			Visible = false;		// not visible until there's a component to show
		}

		public override XView Add(XView view)
		{
			return base.Add(view);
		}

		protected override void OnChildViewsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			base.OnChildViewsChanged(sender, e);

			if (e.OldItems != null)
			{
				foreach (var view in e.OldItems)
					((XView)view).PropertyChanged -= SidebarComponent_PropertyChanged;
			}

			if (e.NewItems != null)
			{
				foreach (var view in e.NewItems)
				{
					if (view is SidebarComponent sideComp)
					{
						sideComp.PropertyChanged += SidebarComponent_PropertyChanged;
						// Newly added components take the current theme colours right away.
						sideComp.OnThemeColorsChanged();
					}
					else
					{
						XLog.InternalError("A SidebarView child is not a SidebarComponent!");
					}
				}
			}

			for (int row = 0; row < RowCount; row++)
			{
				// Negative row heights are reset to 0 so a row taking remaining space does not
				// persist after children change; UpdateSidebarComponentsNow sets heights again.
				if (GetRowHeight(row) < 0)
				{
					SetRowHeight(row, 0);
				}
			}

			UpdateSidebarComponents();
		}

		private void SidebarComponent_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!XLog.AssertArgumentNotNull(sender as SidebarComponent, "sideComp"))
				return;

			switch (e.PropertyName)
			{
				case nameof(Visible):
				case nameof(SidebarComponent.LineCount):
					UpdateSidebarComponents();
					break;
			}
		}

		protected void OnThemeColorsChanged()
		{
			foreach (var view in ChildViews)
			{
				((SidebarComponent)view).OnThemeColorsChanged();
			}
		}

		public override void OnSizeChanged()
		{
			base.OnSizeChanged();

			int height = ViewRect.Height;
			if (height <= 0)
				return;

			// Fonts are sized as if the sidebar held 20 lines; e.g. a 600 px tall sidebar gives 30
			// px lines.
			int TargetComponentLines = 20;

			int lineHeight = height / TargetComponentLines;
			// The large width makes the fit depend on line height alone.
			float maxFontSize = XFont.FontSizeToFit("M", 1610612733, lineHeight, XFont.DefaultFont, false, false);
			
			try
			{
				foreach (var view in ChildViews)
				{
					((SidebarComponent)view).MaxFontSize = maxFontSize;
				}
			}
			catch (Exception e)
			{
				XLog.Error(e);
			}
		}

		private void UpdateSidebarComponents()
		{
			if (_delayedUpdateSidebarComponents == null)
				_delayedUpdateSidebarComponents = new XDelayedTask(UpdateSidebarComponentsNow, 100);

			_delayedUpdateSidebarComponents.Start();
		}

		public void UpdateSidebarComponentsNow()
		{
			// Cancels any queued call so a direct call is not followed by a redundant delayed one.
			_delayedUpdateSidebarComponents?.Cancel();

			// Called when any of the components changes their Visible or LineCount property
			int numRows = RowCount;
			int totalLines = 0;
			int visibleComponents = 0;
			XThickness border;
			bool enabled = false;

			SuspendLayout();

			// Show visible components, adjust total line count
			for (int row = 0; row < numRows; row++)
			{
				var sideComp = GetCellView(row, 0) as SidebarComponent;
				if (sideComp == null)
					continue;

				if (sideComp.Visible)
				{
					// A visible component only shows the sidebar if it enables sidebar visibility;
					// if none does, the whole sidebar stays hidden.
					if ((sideComp as SidebarComponent)!.EnablesSidebarVisibility)
						enabled = true;

					++visibleComponents;

					// The first visible component never gets a top border, even with BorderAbove
					// set.
					bool border_above = visibleComponents > 1 && ((SidebarComponent)sideComp).BorderAbove;
					border = new XThickness(0, border_above ? 1 : 0, 0, 0);
					sideComp.Borders = border;

					totalLines += Math.Max(1, sideComp.LineCount);	// if 0, sidebar takes remaining space
				}
			}

			if (!enabled)
			{
				// no components are enabled, the entire sidebar is now hidden
				Visible = false;
			}
			else if (totalLines <= 0)
			{
				XLog.InternalError("Visible components have total LineCount of zero!");
				Visible = false;
			}
			else
			{
				for (int row = 0; row < numRows; row++)
				{
					var sideComp = GetCellView(row, 0) as SidebarComponent;
					if (sideComp == null || !sideComp.Visible)
					{
						SetRowHeight(row, 0);
					}
					else
					{
						int numLines = sideComp.LineCount;

						if (numLines <= 0)
						{
							// LineCount 0 or below takes the remaining space; e.g. lines 3 and 5
							// plus one -1 give rows 3/9, 5/9 and the rest, as the -1 counts as 1
							// in the total.
							SetRowHeight(row, -1);
						}
						else
						{
							float pct = (float)numLines / (float)totalLines;
							SetRowHeight(row, pct);
						}

						sideComp.OnThemeColorsChanged();
					}
				}

				Visible = true;
			}

			ResumeLayout();
		}

		protected override Size LayoutContent(Rectangle layoutRect, bool measureOnly)
		{
			if (!IsUnconstrained(layoutRect.Width))
			{
				try
				{
					// Horizontal padding is about 2% of the width in device-independent units;
					// e.g. 300 px at scale 2 gives 3.
					int paddingSize = (int)(layoutRect.Width / 50 / XPlatform.NativeViews.DevicePixelScaling);
					XThickness paddingThick = new XThickness(paddingSize, 0);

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
