using System;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Graphics;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Upgrades
{
	public abstract partial class UpgradeItemBaseView : XTableLayoutView
	{
		protected readonly float _fontSizeLarger, _fontSizeSmaller;

        /// <summary>
        /// Static colours shared by all upgrade item views for upgrade, downgrade and change
        /// buttons.
        /// </summary>
        static UpgradeItemBaseView()
        {
            ButtonTextColorNormal = Color.Black;
            ButtonTextColorProUpgrade = XUtils.Darken(Color.Goldenrod);
            ButtonColorUpgrade = Color.LightGreen;
            ButtonColorDowngrade = Color.LightYellow;
            ButtonColorChangeSubscription = Color.LightYellow;
        }

        /// <summary>
        /// Builds the texts for a level; the player limit comes from App.GetMaxPlayers, so a limit
        /// of 50 gives "Pro Tournament 50". Unknown levels log an internal error and return empty
        /// strings.
        /// </summary>
        protected static void GetTitleDescription(AppSubscriptionLevel subsLevel, out String title, out String bestFor, out String description)
		{
			int maxPlayers = App.GetMaxPlayers(subsLevel);
			switch (subsLevel)
			{
				case AppSubscriptionLevel.NoAds:
					{
						title = "No Ads Plus";
                        bestFor = "For home games and small tournaments.";
						description = "+ No adverts\n";
						description += string.Format("+ Tournaments support up to {0} players\n", maxPlayers);
						description += "+ Select Background Images from your media library\n+ Early Warning Blinds Alarm\n+ Import and Export settings via CSV files\n+ Automatically select number of prizes\n+ Support for Early Bird bonus chips";
						// Lock screen notifications are listed only on Android, or in debug builds
						// for testing.
						if (XPlatform.IsAndroid || XLog.IsDebug)
						{
							description += "\n+ Blinds Notification on Lock Screen";
						}
					}
					break;

				case AppSubscriptionLevel.Pro1:
				case AppSubscriptionLevel.Pro2:
				case AppSubscriptionLevel.Pro3:
					{
						title = string.Format("Pro Tournament {0}", maxPlayers);
                        bestFor = "";
						description = string.Format("+ Tournaments support up to {0} players", maxPlayers);
					}
					break;

				default:
					{
						XLog.InternalError(string.Format("GetTitleDescription: Unsupported Subscription Level '{0}'", subsLevel));
						title = "";
                        bestFor = "";
						description = "";
					}
					break;
			}
		}

		protected string GetProDescriptionBenefits()
		{
            var sb = new System.Text.StringBuilder();
            sb.Append("\n+ Tournaments support more players (see below)");
            sb.Append("\n+ Cast only the Blinds Display to remote displays");
			if (XPlatform.IsAndroid || XLog.IsDebug)
			{
				sb.Append("\n+ Hide Android System Bars in Full Screen mode");
			}
			return sb.ToString();
		}

		public UpgradeItemBaseView()
		{
			PurchaseStatusColorGood = Color.DarkGreen;
			PurchaseStatusColorBad = Color.DarkRed;
			WidthFillParent = true;
			Margins = new XThickness(6, 0, 6, 6);
			BordersAll = 1;
			BorderColor = Theme.MainBorderColor;
			PaddingAll = 3;
			// Derived from the default font size, e.g. 20 gives 22 and 18; the Create* helpers use
			// these sizes.
			_fontSizeLarger = Font.Size * 1.1f;
			_fontSizeSmaller = Font.Size * 0.9f;
		}

		protected XView CreateProBadge(float fontSize)
		{
			var b = new XTextView("Pro");
			b.Padding = new XThickness(0, 0, 0, 3);
			b.Margins = new XThickness(6, 0, 0, 6);
			b.FillParent = true;
			b.TextAlign = XContentAlignment.MiddleLeft;
			b.FontSize = fontSize;
			b.BoldFont = true;
            b.ForeColor = Color.DarkGoldenrod;
            return b;
		}

		protected XTextView CreateTitleTextView()
		{
			var v = new XTextView();
			v.FillParent = true;
			v.Font.Size = _fontSizeLarger;
			v.Font.Bold = true;
			v.PaddingAll = 0;
			v.Margins = new XThickness(6, 0, 6, 6);
			v.TextAlign = XContentAlignment.MiddleLeft;
			return v;
		}

		protected XTextView CreateBestForTextView()
		{
			var v = new XTextView();
			v.Font.Size = _fontSizeSmaller;
			v.Font.Bold = true;
			v.PaddingAll = 0;
			v.Margins = new XThickness(6, 0, 0, 3);
			v.TextAlign = XContentAlignment.MiddleLeft;
			return v;
		}

		protected XTextView CreateDescriptionTextView()
		{
			var v = new XTextView();
			v.Font.Size = _fontSizeSmaller;
			v.PaddingAll = 0;
			v.Margins = new XThickness(6, 0, 6, 6);
			return v;
		}
    }
}
