/*
 * Draws a 13×13 grid of poker starting hands and shades each hand's cell by its win odds, taken
 * from StartingHandsOdds for the chosen number of opponents. A size change rebuilds the grid
 * lines, the hand labels and the cell rectangles, and then the colored fills. Changing the
 * opponent count, the minimum win percent or the color direction rebuilds only the fills. Cells
 * are grouped into one path per color, so OnDraw fills each color once and then draws the grid and
 * the text on top.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;
using XPokerRef;
using Path = XLib.Drawing.XGraphicsPath;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools.PokerStrategy.Parts;

public class HeatmapView : XCustomView
{
	/// <summary>
	/// Ranks run from high to low. A cell's row and column index this array, so row 0 and column 0
	/// are aces.
	/// </summary>
	private readonly string[] Ranks = new string[] { "A", "K", "Q", "J", "T", "9", "8", "7", "6", "5", "4", "3", "2" };

	/// <summary>
	/// Maps each hand label, such as "QQ", "AKs" or "T9o", to its cell rectangle. It stays null
	/// until the first size change, which is why the property handlers check it.
	/// </summary>
	private Dictionary<string, RectangleF> _heatCells;
	private Path _gridPath;
	private Path _textPath;

	/// <summary>
	/// _heatColors and _heatPaths share the indexes 0 to 12. Each path holds every cell drawn in
	/// that color.
	/// </summary>
	private Color[] _heatColors;
	private Path[] _heatPaths;

	public HeatmapView()
	{
		CreateHeatColors();
	}

	public int OtherPlayerCount
	{
		get => Get(1);
		set => Set(value);
	}

	public int MinWinPct
	{
		get => Get(10);
		set => Set(value);
	}

	public bool ReverseColors
	{
		get => Get(false);
		set => Set(value);
	}

	protected override void OnPropertyChanged(string property)
	{
		base.OnPropertyChanged(property);

		// Before the first size change there are no cell rectangles to color, so a change made
		// then only shows up once OnSizeChanged runs.
		if (property == nameof(OtherPlayerCount) || property == nameof(MinWinPct))
		{
			if (_heatCells != null)
			{
				CreateHeatPaths();
			}
		}
		else if (property == nameof(ReverseColors))
		{
			CreateHeatColors();
			if (_heatCells != null)
			{
				CreateHeatPaths();
			}
		}
	}

	public override void OnSizeChanged()
	{
		base.OnSizeChanged();
		// The grid must be rebuilt first because CreateHeatPaths reads the new rectangles in
		// _heatCells.
		CreateGridTextPaths();
		CreateHeatPaths();
	}

	private void CreateHeatColors()
	{
		double hue0 = 0;
		double hue1 = 120;

		double s0 = 1.0;
		double l0 = 0.7;

		// The hue steps by 120/12 = 10 degrees, so index 0 is hue 0 (red) and index 12 is hue 120
		// (green), all at the same saturation and lightness.
		double hueIncr = (hue1 - hue0) / 12;
		double hue = hue0;

		_heatColors = new Color[13];

		for (int i = 0; i < 13; i++)
		{
			Color color = XUtils.ColorFromHSL(hue, s0, l0);
			_heatColors[i] = color;
			hue += hueIncr;
		}
	}

	private void CreateGridTextPaths()
	{
		var heatCells = new Dictionary<string, RectangleF>();

		Path gridPath = XPlatform.NewGraphicsPath();
		Path textPath = XPlatform.NewGraphicsPath();

		RectangleF rect = ContentRect;
		// The area shrinks by one pixel so the right and bottom edges fall inside the view.
		rect.Width--;
		rect.Height--;

		float left = rect.Left;
		float top = ContentRect.Top;
		float width = rect.Width;
		float height = rect.Height;

		int rows = 13;

		float rectWidth = width / rows;
		float rectHeight = height / rows;

		int rectWidth_Int = (int)rectWidth;
		int rectHeight_Int = (int)rectHeight;

		// The font is sized so "AAs", a three-character label, fits in 80% of the cell size after
		// it is cut down to whole pixels.
		float fontSize = XFont.FontSizeToFit("AAs", (int)(rectWidth_Int * 0.80f), (int)(rectHeight_Int * 0.80f), Font, true, true);
		XFont font = new XFont(Font, fontSize);

		for (int row = 0; row <= rows; row++)
		{
			float x = rectWidth * row;
			float y = rectHeight * row;

			// Only the 12 interior lines in each direction are added; the outer edge comes from
			// the border that OnDraw draws.
			if (row > 0 && row < rows)
			{
				gridPath.AddLine(left + x, rect.Top, left + x, rect.Bottom);
				gridPath.AddLine(rect.Left, top + y, rect.Right, top + y);
			}

			if (row < rows)
			{
				for (int j = 0; j < rows; j++)
				{
					string text;
					// Pairs sit on the diagonal in bold. Above it the label is suited with the row
					// rank first, and below it offsuit with the column rank first, so row 1 (K)
					// and column 0 (A) gives "AKo".
					if (j == row)
					{
						text = Ranks[row] + Ranks[j];
						font.Bold = true;
					}
					else if (j < row)
					{
						text = Ranks[j] + Ranks[row] + "o";
						font.Bold = false;
					}
					else
					{
						text = Ranks[row] + Ranks[j] + "s";
						font.Bold = false;
					}

					float cellX = rectWidth * j;
					RectangleF textRect = new RectangleF(left + cellX, top + y, rectWidth_Int, rectHeight_Int);

					heatCells[text] = textRect;

					textPath.AddText(text, font, textRect, XContentAlignment.MiddleCenter);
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
		_heatPaths = new Path[13];

		int i = -1;
		int otherPlayerCount = OtherPlayerCount;

		if (!XLog.Assert(otherPlayerCount >= 1)) otherPlayerCount = 1;
		if (!XLog.Assert(otherPlayerCount <= 9)) otherPlayerCount = 9;

		StartingHandsOdds.GetOddsRange(otherPlayerCount, out float max, out float min);
		float range = (max - min);

		foreach (string cellText in _heatCells.Keys)
		{
			float odds = StartingHandsOdds.GetOdds(cellText, otherPlayerCount);
			i++;
			if (i == 13)
				i = 0;

			// Hands below the threshold get no fill and stay blank. For example, MinWinPct 10
			// hides odds under 0.10.
			if (odds < MinWinPct / 100.0f)
				continue;

			float percent = (odds - min) / range;
			// Odds are scaled into 0–1 across the min–max range for this player count. For
			// example, percent 0.9 gives Round(10.8) = 11 and color 13 − 11 − 1 = 1, near red. The
			// best hand (percent 1) gets index 0 unless ReverseColors mirrors it to 12.
			int color = 13 - (int)Math.Round(12 * percent) - 1;

			if (ReverseColors)
				color = 13 - color - 1;

			if (!XLog.Assert(color < 13)) color = 12;
			if (!XLog.Assert(color >= 0)) color = 0;

			Rectangle rect = _heatCells[cellText].ToRectangle(false);
			// Each rectangle grows by one pixel so neighboring fills meet despite the cells being
			// cut to whole pixels.
			rect.Width += 1;
			rect.Height += 1;

			if (_heatPaths[color] == null)
			{
				_heatPaths[color] = XPlatform.NewGraphicsPath();
			}

			_heatPaths[color].AddRect(rect);
		}

		Invalidate();
	}

	public override void OnDraw(XGraphics g)
	{
		base.OnDraw(g);

		if (_heatPaths != null)
		{
			// Fills are drawn first so the grid lines and labels stay visible on top of them.
			for (int i = 0; i < 13; i++)
			{
				if (_heatPaths[i] != null)
				{
					g.FillPath(_heatColors[i], _heatPaths[i]);
				}
			}
		}

		if (_textPath != null)
		{
			XPen gridPen = new XPen(Color.Gray, 1.0f);
			g.DrawPath(gridPen, _gridPath);

			g.FillPath(Color.Black, _textPath);
		}

		g.DrawRectangle(new XPen(Color.DarkRed, 1), g.Bounds);
	}
}
