/*
 * Draws a button icon of three coloured squares in a pyramid, one for each player filter flag, and
 * marks each flag held in a shared collection with a tick or a black dot. The button redraws
 * itself whenever that collection changes.
 */
using System.Collections.Specialized;
using System.Drawing;
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;


namespace BrameVan.BlindsAreUp.Features.Players.Views
{
    /// <summary>
    /// Top Pyramiod Indicator Symbol for Player Filtering.
    /// </summary>
    public class FilterFlagsButton : XCustomButton
    {
        /// <summary>
        /// Indexes 0 to 2 are read when drawing, so the shared array needs at least three colours.
        /// </summary>
        readonly Color[] FlagColors = PlayerFilterModel.FlagColors;

        readonly XCollection<int> _playerActiveFlags;
        readonly bool _drawTick;


        public FilterFlagsButton(XCollection<int> activeFlags, bool drawTick) : base("")
        {
            _playerActiveFlags = activeFlags;
            _drawTick = drawTick;
            PaddingAll = 6;
            GradientButton = false;
            ImageDrawMethod = DrawFilterFlagsIconPyramid;

            // A null collection is allowed: no change handler is attached and the squares are
            // drawn without marks.
            if (_playerActiveFlags != null)
                _playerActiveFlags.CollectionChanged += (object s, NotifyCollectionChangedEventArgs e) => Invalidate();
        }


        void DrawFilterFlagsIconPyramid(XView parentView, XGraphics graphics, Rectangle availableRect)
        {
            void DrawActiveFlagIndicator(XGraphics g, Rectangle i)
            {
                // The drawTick value from the constructor chooses a checkbox tick over a filled
                // black ellipse scaled from the square.
                if (_drawTick)
                    XIconDrawMethods.DrawCheckboxTick(this, g, i, 0.2f, 1);
                else
                {
                    var r = i.ScaleRectangle(0.7f, 0.4f);
                    g.FillEllipse(Color.Black, r);
                }
            }

            // Squares are half the available width, so a width of 40 gives 20 by 20 and the two
            // bottom squares fill the width side by side.
            int squareWidth = availableRect.Width / 2;
            var c = new Rectangle(0, 0, squareWidth, squareWidth);

            // Middle Top Flag
            var r1 = availableRect.AlignContent(c, XContentAlignment.TopCenter);
            // Bottom Left Flag
            var r2 = availableRect.AlignContent(c, XContentAlignment.BottomLeft);
            // Bottom Right Flag
            var r3 = availableRect.AlignContent(c, XContentAlignment.BottomRight);

            // Draw Pyramid
            graphics.FillRectangle(FlagColors[0], r1);
            graphics.FillRectangle(FlagColors[1], r2);
            graphics.FillRectangle(FlagColors[2], r3);

            // The top square marks CheckedInFlag, the bottom left TableFlag and the bottom right
            // SeatFlag.
            if (_playerActiveFlags != null)
            {
                // Highlight Active Flags
                if (_playerActiveFlags.Contains((int)PlayerFilterModel.PlayerFlag.CheckedInFlag))
                    DrawActiveFlagIndicator(graphics, r1);
                if (_playerActiveFlags.Contains((int)PlayerFilterModel.PlayerFlag.TableFlag))
                    DrawActiveFlagIndicator(graphics, r2);
                if (_playerActiveFlags.Contains((int)PlayerFilterModel.PlayerFlag.SeatFlag))
                    DrawActiveFlagIndicator(graphics, r3);
            }
        }
    }
}
