/*
 * Stacks sidebar components in column 0, one per row, and stays hidden unless at least one visible
 * component enables sidebar visibility. When children are added, it gives them the current max
 * font size, subscribes to their property changes and recolors them; when children are removed, it
 * unsubscribes them. Changes to the child list, or to a child's Visible or LineCount, schedule a
 * delayed update on the UI thread. That update gives each visible row a height in proportion to
 * its LineCount. Resizing recomputes the shared font-size cap from the view height, and layout
 * sets each component's side padding from the width.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

using XLib;
using XLib.Views;
using XLib.Drawing;

using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars;


namespace BrameVan.BlindsAreUp.Views.BlindsDisplay
{
    public class SidebarView : XTableLayoutView
    {
        /// <summary>
        /// Which side this sidebar belongs to; fixed at construction.
        /// </summary>
        public readonly SidebarPosition SidebarPosition;

        
        /// <summary>
        /// Font-size cap shared by every child component. It starts at twice the default font size
        /// and is recomputed from the view height in UpdateMaxFontSizes; children added later
        /// receive the current value in OnChildViewsChanged.
        /// </summary>
        private float _maxFontSize;


        public SidebarView (SidebarPosition sidebarPosition)
        {
            SidebarPosition = sidebarPosition;

            Theme.ColorsChanged += OnThemeColorsChanged;

            SetColumnWidth(0, -2);

            _maxFontSize = XFont.DefaultFont.Size*2;

            Padding = new XThickness(6, 0);
            // Starts hidden; only UpdateSidebarComponentsNow makes it visible again.
            Visible = false;
        }


        public override XView Add (XView childView)
        {
            return base.Add(childView);
        }

        protected override void OnChildViewsChanged (Object q, NotifyCollectionChangedEventArgs e2)
        {
            base.OnChildViewsChanged(q, e2);

            // Removed items are cast to XView, so each one must be a view for the unsubscribe to
            // succeed.
            if (e2.OldItems != null)
            {
                foreach (Object obj in e2.OldItems)
                {
                    ((XObject)((XView)obj)).PropertyChanged -= SidebarComponent_PropertyChanged;
                }
            }

            if (e2.NewItems != null)
            {
                foreach (Object obj in e2.NewItems)
                {
                    // A child that is not a SidebarComponent is logged but stays in the child
                    // list; it gets no font cap, subscription or row height.
                    SidebarComponent sideComp = (obj as SidebarComponent);
                    if (sideComp != null)
                    {
                        // A new component gets the current cap and is recolored right away, so it
                        // matches the theme before the delayed row update runs.
                        sideComp.MaxFontSize = _maxFontSize;
                        ((XObject)sideComp).PropertyChanged += SidebarComponent_PropertyChanged;
                        sideComp.OnThemeColorsChanged();
                    }
                    else
                    {
                        XLog.InternalError("A SidebarView child is not a SidebarComponent!");
                    }
                }
            }

            //reset the row heights
            for (var i = 0; i < RowCount; i++)
            {
                // Rows given a height of -1 (components with no lines) are set back to 0 before
                // the update below recomputes every row.
                if (GetRowHeight(i) < 0)
                {
                    SetRowHeight(i, 0);
                }
            }

            UpdateSidebarComponents();
        }

        private void SidebarComponent_PropertyChanged (Object sender, PropertyChangedEventArgs e)
        {
            // The sender must be a SidebarComponent; otherwise the assertion logs and the change
            // is ignored.
            if (!XLog.AssertArgumentNotNull(sender as SidebarComponent, "sideComp", "SidebarComponent_PropertyChanged"))
                return;

            String propName = e.PropertyName;
            // Only these two properties affect row heights or the sidebar's own visibility, so
            // other changes such as MaxFontSize do not trigger a re-layout.
            if (propName == "Visible" || propName == "LineCount")
            {
                UpdateSidebarComponents();
            }
        }

        protected void OnThemeColorsChanged ()
        {
            foreach (SidebarComponent sideComp in this.ChildViews)
            {
                sideComp.OnThemeColorsChanged();
            }
        }
        
        public override void OnSizeChanged ()
        {
            base.OnSizeChanged();

            UpdateMaxFontSizes();
        }

        public void UpdateMaxFontSizes ()
        {
            // The height is treated as 20 notional lines. For example, a height of 600 gives 600 /
            // 20 = 30 px per line, and the cap becomes the font size that fits "M" into 30 px. A
            // height of zero or less leaves the previous cap in place.
            Int32 height = ViewRect.Height;
            if (height <= 0)
                return;

            Int32 totalNumberOfLines = 20;

            Int32 estimatedLineHeight = height / totalNumberOfLines;
            _maxFontSize = XFont.FontSizeToFit("M", ContentAlignment.MiddleCenter, estimatedLineHeight, XFont.DefaultFont);

            try
            {
                // The foreach casts every child to SidebarComponent; any exception from the loop
                // is logged rather than thrown from the resize.
                foreach (SidebarComponent sideComp in this.ChildViews)
                {
                    sideComp.MaxFontSize = _maxFontSize;
                }
            }
            catch (Exception exc)
            {
                XLog.Error(exc);
            }
        }


        /// <summary>
        /// Created on first use; it runs UpdateSidebarComponentsNow 100 ms later on the UI thread.
        /// </summary>
        private XDelayedTask _delayedUpdateSidebarComponents;
        private void UpdateSidebarComponents ()
        {
            if (_delayedUpdateSidebarComponents == null)
            {
                _delayedUpdateSidebarComponents = new XDelayedTask(UpdateSidebarComponentsNow, delayMillisecs: 100, runOnUIThread: true);
            }
            _delayedUpdateSidebarComponents.Start();
        }

        public void UpdateSidebarComponentsNow ()
        {
            // Cancels any pending delayed run, because the work is being done now.
            _delayedUpdateSidebarComponents?.Cancel();

            var numRows = RowCount;
            var totalLinesCount = 0;

            // Layout stays suspended for both passes and every branch reaches ResumeLayout, so the
            // borders, row heights and visibility are applied in one layout.
            SuspendLayout();

            var visibleComponent = false;
            var lastVisibleRow = 0;
            for (var i = 0; i < numRows; i++)
            {
                SidebarComponent sideComp = (GetCellView(i, 0) as SidebarComponent);
                if (sideComp != null && sideComp.Visible)
                {
                    if (sideComp.EnablesSidebarVisibility)
                        visibleComponent = true;

                    lastVisibleRow++;

                    // lastVisibleRow counts the visible components seen so far. The first visible
                    // component never gets a top border, even if its BorderAbove is set.
                    Boolean borderAbove = ((lastVisibleRow > 1) && sideComp.BorderAbove);
                    sideComp.Borders = new XThickness(0, borderAbove ? 1 : 0, 0, 0);

                    // Each visible component counts as at least one line, even when its LineCount
                    // is 0.
                    totalLinesCount += Math.Max(1, sideComp.LineCount);
                }
            }

            // The sidebar shows only if some visible component has EnablesSidebarVisibility. Once
            // it does, visible components without that flag still get rows.
            if (!visibleComponent)
            {
                Visible = false;
            }
            else if (totalLinesCount <= 0)
            {
                XLog.InternalError("Visible components have total LineCount of zero!");
                Visible = false;
            }
            else
            {
                for (var i = 0; i < numRows; i++)
                {
                    SidebarComponent sideComp = (GetCellView(i, 0) as SidebarComponent);
                    if (sideComp == null || !sideComp.Visible)
                    {
                        SetRowHeight(i, 0);
                        continue;
                    }

                    Int32 numLines = sideComp.LineCount;
                    if (numLines <= 0)
                    {
                        // A component with no lines gets height -1 instead of a proportional
                        // share, although it still added 1 to the total.
                        SetRowHeight(i, -1);
                    }
                    else
                    {
                        // Each row's share is its lines over the total. For example, visible
                        // LineCounts of 1, 2 and 1 give a total of 4 and heights of 0.25, 0.5 and
                        // 0.25.
                        Single height = ((Single)numLines / totalLinesCount);
                        SetRowHeight(i, height);
                    }

                    sideComp.OnThemeColorsChanged();
                }

                Visible = true;
            }

            ResumeLayout();
        }


        protected override Size LayoutContent(Rectangle rect, Boolean final)
        {
            if (!XObject.IsUnconstrained(rect.Width))
            {
                try
                {
                    // Integer division happens first, then the result is scaled by the device
                    // pixel factor. For example, a width of 320 gives 320 / 50 = 6, and with a
                    // scaling of 2 that becomes 3.
                    Int32 borderWidth = (Int32)((rect.Width/50) / XPlatform.NativeViews.DevicePixelScaling);
                    var borderButOnLeft = new XThickness(borderWidth, 0);

                    foreach (SidebarComponent sidebarComp in this.ChildViews)
                    {
                        sidebarComp.Padding = borderButOnLeft;
                    }
                }
                catch (Exception exc)
                {
                    XLog.Error(exc);
                }
            }

            return base.LayoutContent(rect, final);
        }
    }
}
