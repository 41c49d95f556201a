/*
 * Abstract card shared by the upgrade items: it sets the card frame, derives two font sizes from
 * the inherited font, and offers factory methods for the badge, title, best-for and description
 * text views so every card is styled the same way. Subclasses implement ClearBillingData and
 * SetBillingData, which the upgrades page calls each time it rebuilds the inventory.
 * GetTitleDescription maps a subscription level to its three display strings through
 * UpgradeBenefits.
 */
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Extras.InAppBilling;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Upgrades
{
	public abstract partial class UpgradeItemBaseView : XTableLayoutView
	{
        public static readonly Color ButtonTextColorNormal = System.Drawing.Color.Black;
		public static readonly Color ButtonTextColorProUpgrade = XUtils.Darken(Color.Goldenrod, 0.50);
        public static readonly Color ButtonColorUpgrade = Color.LightGreen;
		protected static readonly Color ButtonColorDowngrade = Color.LightYellow;
        protected static readonly Color ButtonColorChangeSubscription = Color.LightYellow;
        protected readonly Color PurchaseStatusColorGood = Color.DarkGreen;
		protected readonly Color PurchaseStatusColorBad = Color.DarkRed;
        protected readonly float _fontSizeLarger;
		protected readonly float _fontSizeSmaller;

		public abstract void ClearBillingData();
		public abstract void SetBillingData(XInAppBillingItem? billingItem, XInAppBillingPurchase? purchased, AppSubscriptionLevel subsLevel);

		/// <summary>
		/// No Ads gets the full benefit list. The three Pro levels get a generated title, an empty
		/// best-for line and only the entry-limit bullet, because the shared Pro benefits come from
		/// GetProDescriptionBenefits. Any other level yields three empty strings and logs an
		/// internal error rather than throwing, so the out parameters are always assigned.
		/// </summary>
		protected static void GetTitleDescription(AppSubscriptionLevel subsLevel, out string title, out string bestFor, out string description)
		{
			switch (subsLevel)
			{
                case AppSubscriptionLevel.NoAds:
                    title = "No Ads Plus";
                    bestFor = "For home games and small tournaments";
                    description = UpgradeBenefits.NoAds_Benefits(subsLevel);
                    break;
                case AppSubscriptionLevel.Pro1:
				case AppSubscriptionLevel.Pro2:
                case AppSubscriptionLevel.Pro3:
                    title = UpgradeBenefits.Pro_Title(subsLevel);
					bestFor = "";
					description = UpgradeBenefits.Pro_BenefitsSubsLevel(subsLevel);
					break;
                default:
					title = "";
					bestFor = "";
					description = "";
					XLog.InternalError($"GetTitleDescription: Unsupported Subscription Level '{subsLevel}'");
					break;
			}
		}

        protected string GetProDescriptionBenefits()
        {
            return UpgradeBenefits.Pro_BenefitsCommon;
        }

		public UpgradeItemBaseView()
        {
            WidthFillParent = true;
            Margins = new XThickness(6, 0, 6, 6);
            BordersAll = 1;
            BorderColor = Theme.MainBorderColor;
            PaddingAll = 3;

            // Both sizes are fixed from the font in effect at construction, so a 20 point font
            // gives 22 and 18; being readonly, they do not follow a later font change.
            _fontSizeLarger = this.Font.Size * 1.10f;
            _fontSizeSmaller = this.Font.Size * 0.90f;
		}

        /// <summary>
        /// The badge text is DarkGoldenrod, and UpgradeItemProView copies that colour onto its
        /// title so the two read as one heading.
        /// </summary>
        protected XView CreateProBadge(float fontSize)
        {
            XTextView textView = new XTextView("Pro") { Padding = new XThickness(0, 0, 0, 3), Margins = new XThickness(6, 0, 0, 6), FillParent = true, TextAlign = XContentAlignment.MiddleLeft, FontSize = fontSize, BoldFont = true, ForeColor = Color.DarkGoldenrod };
            
            return textView;
        }

		protected XTextView CreateTitleTextView()
        {
            return new XTextView()
            {
                FillParent = true,
                Font = { Size = this._fontSizeLarger, Bold = true },
                PaddingAll = 0,
                Margins = new XThickness(6, 0, 6, 6),
                TextAlign = XContentAlignment.MiddleLeft
            };
        }

        protected XTextView CreateBestForTextView()
        {
            return new XTextView()
            {
                Font = { Size = _fontSizeSmaller, Bold = true },
                PaddingAll = 0,
                Margins = new XThickness(6, 0, 0, 3),
                TextAlign = XContentAlignment.MiddleLeft
            };
        }

        protected XTextView CreateDescriptionTextView()
        {
            return new XTextView()
            {
                Font = { Size = _fontSizeSmaller },
                PaddingAll = 0,
                Margins = new XThickness(6, 0, 6, 6),
            };
        }
    }
}
