/*
 * Draws a 13 by 13 grid of poker starting hands and colours each cell by its win odds against a
 * given number of other players. On a size change, CreateGridTextPaths lays out the grid lines,
 * the hand labels and a map from label to cell rectangle; CreateHeatPaths then uses that map with
 * StartingHandsOdds to group cells into one fill path per colour. CreateHeatColors builds the
 * 13-entry colour table that OnDraw indexes with the same colour index. Changing OtherPlayerCount
 * or MinWinPct rebuilds the heat paths, but only once the cell map exists.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;

using XLib;
using XLib.Drawing;
using XLib.Views;

#endregion

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.PokerStrategy.Parts
{
  public partial class HeatmapView : XCustomView
  {
    #region Constructors

    public HeatmapView()
    {
      // The rank order, high to low, fixes both the row/column order of the grid and the size of
      // the colour table (13 entries).
      Ranks = new[] {"A", "K", "Q", "J", "T", "9", "8", "7", "6", "5", "4", "3", "2"};
      CreateHeatColors();
    }

    #endregion

    #region Properties

    public int OtherPlayerCount
    {
      get { return Get(1); }
      set { Set(value); }
    }

    public int MinWinPct
    {
      get { return Get(10); }
      set { Set(value); }
    }

    public bool ReverseColors { get { return Get(false); } }

    #endregion

    #region Type: XView Overrides

    protected override void OnPropertyChanged(string propertyName)
    {
      base.OnPropertyChanged(propertyName);

      if (propertyName == nameof(OtherPlayerCount) || propertyName == nameof(MinWinPct))
      {
        // Cell rectangles only exist after the first size change, so property changes before
        // layout just store the value; OnSizeChanged builds the paths later.
        if (_heatCells != null)
          CreateHeatPaths();
      }
      else if (propertyName == nameof(ReverseColors))
        CreateHeatColors();
    }

    public override void OnSizeChanged()
    {
      base.OnSizeChanged();
      CreateGridTextPaths();
      CreateHeatPaths();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Spreads 13 colours evenly from red (hue 0) to green (hue 120) at fixed saturation and
    /// lightness: the step is 120 / 12 = 10, so index 0 is hue 0, index 6 is hue 60, and index 12
    /// is hue 120.
    /// </summary>
    private void CreateHeatColors()
    {
      double hue0 = 0; //red
      double hue1 = 120; //green
      double totalHueRange = hue1 - hue0;
      double saturation = 1.0;
      double lightness = 0.70;

      double hueIncrement = totalHueRange / (Ranks.Length - 1);
      double hue = hue0;

      _heatColors = new Color[Ranks.Length + 0];

      for (int i = 0; i < Ranks.Length + 0; i++)
      {
        Color color = XUtils.ColorFromHSL(hue, saturation, lightness);
        _heatColors[i] = color;
        hue += hueIncrement;
      }
    }

    private void CreateGridTextPaths()
    {
      Dictionary<string, RectangleF> cells = new Dictionary<string, RectangleF>();
      XGraphicsPath pathGrid = XPlatform.NewGraphicsPath();
      XGraphicsPath pathText = XPlatform.NewGraphicsPath();

      // The grid is laid out one pixel narrower and shorter than the content rectangle.
      var area = ContentRect;
      area.Width -= 1;
      area.Height -= 1;

      float areaX = area.Left;
      float areaY = ContentRect.Top;
      float areaW = area.Width;
      float areaH = area.Height;

      const int BOXES = 13;
      // Cell positions step by the float width, while the rectangles use the truncated integer
      // width, so cells can fall up to a pixel short of the next one.
      float cellW = areaW / BOXES;
      float cellH = areaH / BOXES;
      int cellWInt = (int)cellW;
      int cellHInt = (int)cellH;

      // The font is sized so a three-character label fits in 80% of a cell.
      float fontSize = XFont.FontSizeToFit("AAs", (int)(cellWInt * 0.80f), (int)(cellHInt * 0.80f), Font);
      XFont font = new XFont(Font, fontSize);

      // The loop runs to 13 inclusive so the inner grid lines cover indexes 1 to 12; the outer
      // edges are left to the border drawn in OnDraw, and labels are only made for rows 0 to 12.
      for (int i = 0; i <= BOXES; i++)
      {
        float x = cellW * i;
        float y = cellH * i;

        if (i > 0 && i < BOXES)
        {
          pathGrid.AddLine(areaX + x, area.Top, areaX + x, area.Bottom);
          pathGrid.AddLine(area.Left, areaY + y, area.Right, areaY + y);
        }

        if (i < BOXES)
          for (int j = 0; j < BOXES; j++)
          {
            string cellRankText;
            // Row i, column j: the diagonal holds pairs in bold, cells left of the diagonal hold
            // offsuit hands and cells right of it hold suited hands. For example, row 0 column 1
            // is "AKs", row 1 column 0 is "AKo" and row 0 column 0 is "AA".
            if (j == i)
            {
              cellRankText = Ranks[i] + Ranks[j];
              font.Bold = true;
            }
            else if (j < i)
            {
              cellRankText = Ranks[j] + Ranks[i] + "o";
              font.Bold = false;
            }
            else
            {
              cellRankText = Ranks[i] + Ranks[j] + "s";
              font.Bold = false;
            }

            float jPos = cellW * j;
            RectangleF cellRect = new RectangleF(areaX + jPos, areaY + y, cellWInt, cellHInt);

            // Each of the 169 labels is distinct, so the dictionary holds one rectangle per hand,
            // keyed by its label.
            cells[cellRankText] = cellRect;

            pathText.AddText(cellRankText, font, cellRect, XContentAlignment.MiddleCenter);
          }
      }

      _heatCells = cells;
      _gridPath = pathGrid;
      _textPath = pathText;

      Invalidate();
    }

    /// <summary>
    /// Puts each cell's rectangle into the path for its colour index. Cells whose odds fall below
    /// MinWinPct percent are left unfilled.
    /// </summary>
    private void CreateHeatPaths()
    {
      _heatPaths = new XGraphicsPath[Ranks.Length + 0];

      int colorIdx = -1;

      int otherPlayerCount = OtherPlayerCount;
      // The player count is clamped to 1 through 9, and the assert logs any value outside that
      // range.
      if (!XLog.Assert(otherPlayerCount >= 1))
        otherPlayerCount = 1;
      if (!XLog.Assert(otherPlayerCount <= 9))
        otherPlayerCount = 9;

      StartingHandsOdds.GetOddsRange(otherPlayerCount, out float maxOdds, out float minOdds);

      float oddsR = maxOdds - minOdds;

      foreach (string cellRank in _heatCells.Keys)
      {
        float odds = StartingHandsOdds.GetOdds(cellRank, otherPlayerCount);

        if (++colorIdx == Ranks.Length + 0)
          colorIdx = 0;

        // Odds are fractions, so MinWinPct 10 hides every hand whose odds are below 0.10.
        if (odds < MinWinPct / 100f)
          continue;

        // Odds are scaled to 0..1 over the range for this player count and mapped backwards onto
        // the colours: normalized 1 gives 13 - 12 - 1 = 0 (red), 0 gives 12 (green), and 0.5 gives
        // 13 - 6 - 1 = 6. ReverseColors mirrors the index.
        float normalizedOdds = (odds - minOdds) / oddsR;
        int rankIdx = Ranks.Length + 0 - (int)Math.Round((double)((Ranks.Length - 1) * normalizedOdds)) - 1;
        if (ReverseColors)
          rankIdx = Ranks.Length + 0 - rankIdx - 1;

        if (!XLog.Assert(rankIdx < Ranks.Length))
          rankIdx = Ranks.Length - 1;

        if (!XLog.Assert(rankIdx >= 0))
          rankIdx = 0;

        Rectangle rect = _heatCells[cellRank].ToRectangle();
        // The extra pixel makes each fill reach the edge of the neighbouring cell, which the
        // truncated cell size would otherwise leave uncovered.
        rect.Width += 1;
        rect.Height += 1;

        if (_heatPaths[rankIdx] == null)
          _heatPaths[rankIdx] = XPlatform.NewGraphicsPath();
        _heatPaths[rankIdx].AddRect(rect);
      }

      Invalidate();
    }

    /// <summary>
    /// Draws in layers: first the heat fills, then the grey grid and black labels over them, then a
    /// dark red border around the bounds.
    /// </summary>
    public override void OnDraw(XGraphics graphics)
    {
      base.OnDraw(graphics);
      if (_heatPaths != null)
        for (int rankIdx = 0; rankIdx < Ranks.Length + 0; rankIdx++)
        {
          if (_heatPaths[rankIdx] != null)
          {
            graphics.FillPath(_heatColors[rankIdx], _heatPaths[rankIdx]);
          }
        }

      if (_textPath != null)
      {
        XPen penGrid = new XPen(Color.Gray, 1);
        graphics.DrawPath(penGrid, _gridPath);
        graphics.FillPath(Color.Black, _textPath);
      }

      graphics.DrawRectangle(new XPen(Color.DarkRed, 1), graphics.Bounds);
    }

    #endregion
  }
}
