/*
 * Lays out a sidebar of SidebarComponent rows in one column, giving each visible component a share
 * of the height in proportion to its LineCount. Adding or removing children, or a change to a
 * child's Visible or LineCount, schedules a delayed recalculation in UpdateSidebarComponentsNow.
 * That method also hides the whole sidebar unless some visible component has
 * EnablesSidebarVisibility. Theme color changes are passed on to every child, and size changes set
 * a font size cap for all of them.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using BrameVan.BlindsAreUp.Models.Sidebar;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars
{
  public partial class SidebarView : XTableLayoutView
  {
    public readonly SidebarPosition SidebarPosition;
    private XDelayedTask _delayedUpdateSidebarComponents;


    /// <summary>
    /// Starts hidden and only becomes visible once UpdateSidebarComponentsNow finds a visible
    /// component that enables it.
    /// </summary>
    public SidebarView(SidebarPosition sidebarPosition)
    {
      SidebarPosition = sidebarPosition;
      Theme.ColorsChanged += OnThemeColorsChanged;

      SetColumnWidth(0, -2);

      Padding = new XThickness(6, 0);

      Visible = false;

      return;
    }


    public override XView Add(XView v)
    {
      return base.Add(v);
    }


    /// <summary>
    /// Handlers move with the children, so removed components no longer trigger updates; new
    /// components get theme colors at once.
    /// </summary>
    protected override void OnChildViewsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      base.OnChildViewsChanged(sender, e);

      // Handle View-level events and update things appropriately
      if (e.OldItems != null)
      {
        foreach (XView v in e.OldItems)
        {
          v.PropertyChanged -= SidebarComponent_PropertyChanged;
        }
      }

      if (e.NewItems != null)
      {
        foreach (XView v in e.NewItems)
        {
          var c = v as SidebarComponent;
          if (c != null)
          {
            c.PropertyChanged += SidebarComponent_PropertyChanged;
            c.OnThemeColorsChanged();
          }
          else
          {
            XLog.InternalError("A SidebarView child is not a SidebarComponent!");
          }
        }
      }

      // Rows with a negative height are collapsed to zero until UpdateSidebarComponentsNow assigns
      // their proper heights.
      for (int row = 0; row < RowCount; row++)
      {
        if (GetRowHeight(row) < 0)
        {
          SetRowHeight(row, 0);
        }
      }

      UpdateSidebarComponents();

      return;
    }


    private void SidebarComponent_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!XLog.AssertArgumentNotNull(sender as SidebarComponent, "sideComp", nameof(SidebarComponent_PropertyChanged)))
        return;

      string propName = e.PropertyName;

      if (propName == nameof(XView.Visible) || propName == nameof(SidebarComponent.LineCount))
      {
        UpdateSidebarComponents();
      }
    }


    /// <summary>
    /// Casts every child, so it relies on all children being SidebarComponents.
    /// </summary>
    protected void OnThemeColorsChanged()
    {
      foreach (var v in ChildViews)
      {
        ((SidebarComponent)v).OnThemeColorsChanged();
      }
    }


    public override void OnSizeChanged()
    {
      base.OnSizeChanged();

      // Takes the view's height as the space to divide: 600 split over 20 lines gives 30 per line,
      // and the largest font whose 'M' fits in 30 becomes each component's MaxFontSize.
      int width = ViewRect.Height;
      if (width <= 0)
        return;

      // Hack: We know the standard/default font height, so we can just say how tall to make each
      // line in the sidebar based on how many lines we want to display, so we know how tall
      // each entry must be to fit the allotted height...
      int maxItems = 20;
      int maxLineHeight = width / maxItems;

      float maxFontSize = XFont.FontSizeToFit("M", int.MaxValue, maxLineHeight, XFont.DefaultFont);

      try
      {
        foreach (var v in ChildViews)
        {
          var scomp = (SidebarComponent)v;
          scomp.MaxFontSize = maxFontSize;
        }
      }
      catch (Exception ex)
      {
        XLog.Error(ex);
      }
    }


    /// <summary>
    /// Each call starts the delayed task again, so calls close together lead to one recalculation;
    /// the task is created on first use.
    /// </summary>
    private void UpdateSidebarComponents()
    {
      // Delay a bit to debounce a bunch of calls that might come close together:
      if (_delayedUpdateSidebarComponents == null)
      {
        _delayedUpdateSidebarComponents = new XDelayedTask(UpdateSidebarComponentsNow, 100, true);
      }
      _delayedUpdateSidebarComponents.Start();
    }


    public void UpdateSidebarComponentsNow()
    {
      // Cancels any pending delayed run, since this call does the same work.
      _delayedUpdateSidebarComponents?.Cancel();

      int rowCount = RowCount;
      int totalLineCount = 0;

      SuspendLayout();

      bool enablesSidebarVisibility = false;
      int visibleRowCount = 0;

      // The first pass over visible components notes whether any of them enables the sidebar. It
      // draws a top border only on the second and later visible ones that ask for it, and sums
      // their line counts, counting at least 1 each.
      for (int row = 0; row < rowCount; row++)
      {
        var scomp = GetCellView(row, 0) as SidebarComponent;
        if (scomp == null || !scomp.Visible)
        {
          continue;
        }

        if (scomp.EnablesSidebarVisibility)
        {
          enablesSidebarVisibility = true;
        }


        visibleRowCount++;

        bool showBorderAbove = (visibleRowCount > 1 && scomp.BorderAbove);
        scomp.Borders = new XThickness(0, showBorderAbove ? 1 : 0, 0, 0);

        totalLineCount += Math.Max(1, scomp.LineCount);
      }


      // If nothing (of consequence) is safe to display, don't display sidebar:
      if (!enablesSidebarVisibility)
      {
        Visible = false;
      }
      else if (totalLineCount <= 0)
      {
        XLog.InternalError("Visible components have total LineCount of zero!");

        Visible = false;
      }
      else
      {
        // The second pass sets heights: hidden rows get 0, a component with a LineCount of 0 or
        // less gets -1, and each other component gets its fraction of totalLineCount. For example,
        // counts of 3, 1 and 0 give a total of 5 and heights of 0.6, 0.2 and -1.
        for (int row = 0; row < rowCount; row++)
        {
          var scomp = GetCellView(row, 0) as SidebarComponent;
          if (scomp == null || !scomp.Visible)
          {
            SetRowHeight(row, 0);
            continue;
          }

          int lineCount = scomp.LineCount;
          if (lineCount <= 0)
          {
            SetRowHeight(row, -1);
          }
          else
          {
            float height = (float)lineCount / (float)totalLineCount;
            SetRowHeight(row, height);
          }

          scomp.OnThemeColorsChanged();
        }

        Visible = true;
      }

      ResumeLayout();
    }


  } // end class
}
