/*
 * Provides the shared styling and text content for the upgrade item cards. A static lookup maps
 * each subscription level to its title, "best for" line and benefits text. The constructor styles
 * the card and derives a larger and a smaller font size from the card's own font. The text view
 * factory methods read those sizes, so subclasses call them after the base constructor has run.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Extras.InAppBilling;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Upgrades {
    public abstract partial class UpgradeItemBaseView : XTableLayoutView {

        protected static readonly Color ButtonTextColorNormal = Color.Black;
        /// <summary>
        /// Text color for pro upgrade buttons: Goldenrod passed through XUtils.Darken with a factor
        /// of 0.5.
        /// </summary>
        protected static readonly Color ButtonTextColorProUpgrade = XUtils.Darken(Color.Goldenrod, 0.5);
        protected static readonly Color ButtonColorUpgrade = Color.LightGreen;
        protected static readonly Color ButtonColorDowngrade = Color.LightYellow;
        protected static readonly Color ButtonColorChangeSubscription = Color.LightYellow;


        /// <summary>
        /// NoAds gets a fixed title and "best for" line. Pro1, Pro2 and Pro3 share one branch that
        /// takes the title and benefits from UpgradeBenefits by level and leaves "best for" empty.
        /// Any other level logs an internal error and returns three empty strings rather than
        /// throwing.
        /// </summary>
        protected static void GetTitleDescription(AppSubscriptionLevel subsLevel, out string title, out string bestFor, out string description) {
            switch (subsLevel) {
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
                XLog.InternalError(String.Format("GetTitleDescription: Unsupported Subscription Level '{0}'", subsLevel));
                title = "";     // bogus placeholders to keep the compiler happy
                bestFor = "";
                description = "";
                break;
            }
        }

        /// <summary>
        /// Returns the benefits text common to every Pro level, unlike Pro_BenefitsSubsLevel, which
        /// varies with the level.
        /// </summary>
        protected string GetProDescriptionBenefits() {
            return UpgradeBenefits.Pro_BenefitsCommon;
        }

        public UpgradeItemBaseView() {
            PurchaseStatusColorGood = Color.DarkGreen;
            PurchaseStatusColorBad = Color.DarkRed;
            WidthFillParent = true;
            Margins = new XThickness(6, 0, 6, 6);
            BordersAll = 1;
            BorderColor = Theme.MainBorderColor;
            PaddingAll = 3;
            // Both sizes come from the card font at construction, e.g. a 10pt font gives 11pt and
            // 9pt. The Create* factories read these fields.
            _fontSizeLarger = Font.Size * 1.1f;
            _fontSizeSmaller = Font.Size * 0.9f;
        }

        /// <summary>
        /// Builds a bold dark goldenrod "Pro" label whose font size the caller sets, with a bottom
        /// padding of 3 and a left margin of 6.
        /// </summary>
        protected XView CreateProBadge(float fontSize) {
            var res = new XTextView("Pro");
            res.Padding = new XThickness(0, 0, 0, 3);
            res.Margins = new XThickness(6, 0, 0, 6);
            res.FillParent = true;
            res.TextAlign = XContentAlignment.MiddleLeft;
            res.FontSize = fontSize;
            res.BoldFont = true;
            res.ForeColor = Color.DarkGoldenrod;
            return res;
        }

        /// <summary>
        /// Title view: larger bold font, left-aligned and vertically centred, filling its cell.
        /// </summary>
        protected XTextView CreateTitleTextView() {
            var res = new XTextView();
            res.FillParent = true;
            res.Font.Size = _fontSizeLarger;
            res.Font.Bold = true;
            res.PaddingAll = 0;
            res.Margins = new XThickness(6, 0, 6, 6);
            res.TextAlign = XContentAlignment.MiddleLeft;
            return res;
        }

        /// <summary>
        /// "Best for" view: smaller bold font, with no right margin and a bottom margin of 3
        /// instead of 6.
        /// </summary>
        protected XTextView CreateBestForTextView() {
            var res = new XTextView();
            res.Font.Size = _fontSizeSmaller;
            res.Font.Bold = true;
            res.PaddingAll = 0;
            res.Margins = new XThickness(6, 0, 0, 3);
            res.TextAlign = XContentAlignment.MiddleLeft;
            return res;
        }

        /// <summary>
        /// Description view: smaller, non-bold font with the standard 6 side and bottom margins.
        /// </summary>
        protected XTextView CreateDescriptionTextView() {
            var res = new XTextView();
            res.Font.Size = _fontSizeSmaller;
            res.PaddingAll = 0;
            res.Margins = new XThickness(6, 0, 6, 6);
            return res;
        }
    }
}
