/*
 * Builds one row of the league standings. The row shows the place, the player's name, the
 * formatted points, and an arrow icon. Place and points are bound to the LeagueStanding, so the
 * row updates when those properties change.
 */
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.Players.Views;

using XLib;
using XLib.Drawing;
using XLib.Protocol;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.League.Views.Parts
{
    public class LeagueStandingsItemView : XTableLayoutView
    {
        private readonly LeagueStanding _leagueStanding;

        public LeagueStandingsItemView(LeagueStanding leagueStanding)
        {
            _leagueStanding = leagueStanding;

            this.Margins = new XThickness(Theme.LeftIndent, 0);

            // place num
            XView v1;
            {
                var v = new XTextView();
                v.BoldFont = true;
                v.Padding = new XThickness(10, 6);
                // A minimum width of "000.00" gives the place column the same width in every row,
                // so places line up down the list.
                v.MinimumContentWidth = XPlatform.MeasureText(Font, "000.00").Width;
                v.BindTextTo(leagueStanding, PropertyName.Of(() => leagueStanding.Position));
                v1 = v;
            }


            // player names + error container
            XView v2;
            {
                v2 = CreateNamesAndErrorLayout();
                v2.Padding = new XThickness(10, 6);
            }


            XView v3;
            {
                var v = new XTextView();
                v.Padding = new XThickness(10, 6, 20, 6);
                v.TextAlign = XContentAlignment.MiddleRight;
                v.BindTextTo(leagueStanding, PropertyName.Of(() => leagueStanding.PointsFormatted));
                v3 = v;
            }


            XView v4;
            {
                var v = new XImageView();
                v.ImageDrawMethod = XIconDrawMethods.DrawIconCollapsed;
                v.Margins = new XThickness(6, 0, 6, 0);
                v4 = v;
            }

            // Place is aligned top-right, so its digits line up on the right and stay level with
            // the first line of the name.
            SetCellView(0, 0, v1, XContentAlignment.TopRight);
            SetCellView(0, 1, v2);
            SetCellView(0, 2, v3);
            SetCellView(0, 3, v4);

            SetColumnWidths([-1, -2, -1, -1]);
        }


        /// <summary>
        /// Builds only a PlayerNameView, given both the standing's PlayerId and its Player object.
        /// </summary>
        private XView CreateNamesAndErrorLayout()
        {
            // load player name

            var v = new PlayerNameView()
            {
                PlayerId = _leagueStanding.PlayerId,
                PlayerObject = _leagueStanding.Player
            };
            return v;
        }
    }
}
