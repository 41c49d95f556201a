/*
 * Draws a 13 by 13 starting-hand grid. Pairs sit on the diagonal in bold, suited hands above it
 * and offsuit hands below it. A size change rebuilds the cell rectangles, grid lines and labels,
 * then groups the cells into 13 fill paths by their win odds against OtherPlayerCount opponents.
 * Each fill path is painted with one of 13 hues running from red to green. Changing
 * OtherPlayerCount or MinWinPct rebuilds only the fill paths. OnDraw paints the fills first, then
 * the grid, the labels and a border.
 */
using System;
using System.Collections.Generic;
using XLib;
using XLib.Drawing;
using XLib.Views;

using ColorDrawing = System.Drawing.Color;
using RectangleDrawing = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.PokerStrategy.Parts
{
    public partial class HeatmapView : XCustomView
    {
        public HeatmapView()
        {
            // Ranks run from high to low. Row index i and column index j both index this array.
            Ranks = new[] { "A", "K", "Q", "J", "T", "9", "8", "7", "6", "5", "4", "3", "2" };
            CreateHeatColors();
        }

        public int OtherPlayerCount { get { return Get(1); } set { Set(value); } }
        public int MinWinPct { get { return Get(10); } set { Set(value); } }
        public bool ReverseColors { get { return Get(false); } }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(OtherPlayerCount) || propertyName == nameof(MinWinPct))
            {
                // _heatCells stays null until the first size change, and CreateHeatPaths cannot
                // run without it.
                if (_heatCells != null)
                    CreateHeatPaths();
            }
            else if (propertyName == nameof(ReverseColors))
            {
                CreateHeatColors();
            }
        }

        public override void OnSizeChanged()
        {
            base.OnSizeChanged();

            CreateGridTextPaths();
            CreateHeatPaths();
        }

        private void CreateHeatColors()
        {
            // Hue 0 is red and hue 120 is green. With 12 intervals of 10 degrees, index 0 is red,
            // index 6 is hue 60 (yellow) and index 12 is green.
            double startHue = 0;
            double endHue = 120;
            double saturation = 1.0;
            double lightness = 0.7;

            double hueRange = endHue - startHue;  // total hue range
            double hueInterval = hueRange / 12;   // 12 equal intervals
            double orgHue = startHue;

            _heatColors = new ColorDrawing[13];

            for (int i = 0; i < 13; i++)
            {
                var color = XUtils.ColorFromHSL(orgHue, saturation, lightness);
                _heatColors[i] = color;
                orgHue += hueInterval;
            }
        }

        private void CreateGridTextPaths()
        {
            var heatCells = new Dictionary<string, RectangleF>();
            var gridPath = XPlatform.NewGraphicsPath();
            var textPath = XPlatform.NewGraphicsPath();

            var gridRect = ContentRect;
            gridRect.Width -= 1;
            gridRect.Height -= 1;

            var left = gridRect.Left + 0f;
            var top = ContentRect.Top + 0f;
            var width = gridRect.Width + 0f;
            var height = gridRect.Height + 0f;
            var steps = 13;
            // For example, a content width of 261 becomes 260 after the one-pixel trim, giving
            // cells 20 wide.
            var cellWidth = width / steps;
            var cellHeight = height / steps;
            var cellWidthInt = (int)cellWidth;
            var cellHeightInt = (int)cellHeight;
            // The font is sized so a three-character sample fits within 80% of a truncated cell.
            var bestFontSize = XFont.FontSizeToFit("AAs", (int)(cellWidthInt * 0.80f), (int)(cellHeightInt * 0.80f), Font);
            var font = new XFont(Font, bestFontSize);

            for (int i = 0; i <= steps; i++)
            {
                var x = cellWidth * i;
                var y = cellHeight * i;

                // Only interior lines are added. The outer edge comes from the border drawn in
                // OnDraw.
                if (i > 0 && i < steps)
                {
                    gridPath.AddLine(left + x, gridRect.Top, left + x, gridRect.Bottom);
                    gridPath.AddLine(gridRect.Left, top + y, gridRect.Right, top + y);
                }

                if (i < steps)
                {
                    for (int j = 0; j < steps; j++)
                    {
                        string cellName;
                        // The higher rank always comes first. Row 0 with column 1 gives "AKs", and
                        // row 1 with column 0 gives "AKo".
                        if (j == i)
                        {
                            cellName = Ranks[i] + Ranks[j];
                            // One font object is reused, so Bold must be set on every branch
                            // before AddText.
                            font.Bold = true;
                        }
                        else if (j < i)
                        {
                            cellName = Ranks[j] + Ranks[i] + "o";
                            font.Bold = false;
                        }
                        else
                        {
                            cellName = Ranks[i] + Ranks[j] + "s";
                            font.Bold = false;
                        }

                        var cellX = cellWidth * j;
                        // Cell origins stay fractional while sizes are truncated to whole units.
                        // These rectangles are the keys used for the odds lookup in
                        // CreateHeatPaths.
                        var cellRect = new RectangleF(left + cellX, top + y, cellWidthInt, cellHeightInt);
                        heatCells[cellName] = cellRect;
                        textPath.AddText(cellName, font, cellRect, XContentAlignment.MiddleCenter);
                    }
                }
            }

            _heatCells = heatCells;
            _gridPath = gridPath;
            _textPath = textPath;

            Invalidate();
        }

        private void CreateHeatPaths()
        {
            // A fresh array is made on each call. Slots for colours with no qualifying cells stay
            // null, and OnDraw skips them.
            _heatPaths = new XGraphicsPath[13];

            var players = OtherPlayerCount;
            // Out-of-range counts are logged and then clamped to 1 through 9.
            XLog.Assert(players >= 1);
            if (players < 1) players = 1;
            XLog.Assert(players <= 9);
            if (players > 9) players = 9;

            float maxOdds, minOdds;
            StartingHandsOdds.GetOddsRange(players, out maxOdds, out minOdds);
            var range = maxOdds - minOdds;

            foreach (var heatCell in _heatCells.Keys)
            {
                var odds = StartingHandsOdds.GetOdds(heatCell, players);

                // Odds are fractions, so MinWinPct 10 means cells below 0.10 get no fill at all.
                if (odds < MinWinPct / 100.0f) continue;

                var percent = (odds - minOdds) / range;
                // The odds are scaled across the range. At maxOdds, percent is 1 and the index is
                // 0 (red); at minOdds the index is 12 (green); at the midpoint round(6) gives
                // index 6. ReverseColors mirrors the result.
                var index = 13 - (int)Math.Round(12f * percent) - 1;
                if (ReverseColors) index = 13 - index - 1;

                XLog.Assert(index < 13);
                if (index >= 13) index = 12;

                XLog.Assert(index >= 0);
                if (index < 0) index = 0;

                var cellRect = _heatCells[heatCell].ToRectangle(false);
                cellRect.Width += 1;
                cellRect.Height += 1;

                // Each colour index gets a path only once a cell needs it, so all rectangles of
                // one colour share a single path.
                if (_heatPaths[index] == null)
                    _heatPaths[index] = XPlatform.NewGraphicsPath();

                _heatPaths[index].AddRect(cellRect);
            }

            Invalidate();
        }

        public override void OnDraw(XGraphics graphics)
        {
            base.OnDraw(graphics);

            // Both paths stay null until the first size change, so an unsized view draws only its
            // border.
            if (_heatPaths != null)
            {
                for (int i = 0; i < 13; i++)
                {
                    if (_heatPaths[i] != null)
                    {
                        graphics.FillPath(_heatColors[i], _heatPaths[i]);
                    }
                }
            }

            // The grid and text paths are assigned together, so checking _textPath also covers
            // _gridPath.
            if (_textPath != null)
            {
                var pen = new XPen(ColorDrawing.Gray, 1);
                graphics.DrawPath(pen, _gridPath);
                graphics.FillPath(ColorDrawing.Black, _textPath);
            }

            graphics.DrawRectangle(new XPen(ColorDrawing.DarkRed, 1), graphics.Bounds);
        }
    }
}
