/*
 * Card grouping the three monthly Pro subscription tiers under one shared header: a row with the
 * Pro badge, the title and a period label, then the best-for line, the common Pro benefits, and
 * one UpgradeItemView per tier. Create builds and stacks these six rows. The section fields stay
 * null until Create has run, and ClearBillingData and SetBillingData use them without checks. The
 * page clears the card and then feeds it one item and purchase per tier, and SetBillingData routes
 * each pair to the matching section.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Extras.InAppBilling;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Upgrades
{
    public partial class UpgradeItemProView : UpgradeItemBaseView
    {
        #region Private fields

        XTableLayoutView? _titleLayout;
        XView? _proIconView;
        XTextView? _txtTitle;
        XTextView? _txtBestFor;
        XTextView? _txtDescription;
        
        UpgradeItemView? _upgradeSectionPro1;
		UpgradeItemView? _upgradeSectionPro2;
		UpgradeItemView? _upgradeSectionPro3;
		
        /// <summary>
        /// Holds the last purchase seen since ClearBillingData and is used to detect more than one
        /// active Pro subscription within a single pass.
        /// </summary>
        XInAppBillingItem? _purchasedBillingItem;
        XInAppBillingPurchase? _purchased;

#endregion // Private fields

        void Create()
        {
            _proIconView = CreateProBadge(Font.Size * 1.5f);
            _proIconView.Margins = _proIconView.Margins.WithBottomSetTo(0);

            _txtTitle = CreateTitleTextView();
            _txtTitle.Text = "Tournament";
            _txtTitle.Margins = _txtTitle.Margins.WithBottomSetTo(0);
            _txtTitle.ForeColor = _proIconView.ForeColor;

            var txtSubscriptionPeriodBaseline = new XTextView("Monthly Subscription");
            txtSubscriptionPeriodBaseline.FontSize = _fontSizeSmaller;
            txtSubscriptionPeriodBaseline.TextAlign = XContentAlignment.BottomCenter;
            txtSubscriptionPeriodBaseline.MarginsAll = 6;

            _titleLayout = new XTableLayoutView();
            _titleLayout.SetCellView(0, 0, _proIconView);
            _titleLayout.SetCellView(0, 1, _txtTitle);
            _titleLayout.SetCellView(0, 2, txtSubscriptionPeriodBaseline);

            _titleLayout.SetColumnWidths(new float[] { -1f, -2f, -1f });

            _txtBestFor = CreateBestForTextView();
            _txtBestFor.Text = "For professional games and larger tournaments";
            _txtBestFor.Margins = _txtBestFor.Margins.WithTopSetTo(0);

            _txtDescription = CreateDescriptionTextView();
            _txtDescription.Text = GetProDescriptionBenefits();

            _upgradeSectionPro1 = new UpgradeItemView(AppSubscriptionLevel.Pro1, XConvert.PeriodUnitsISO8601_1Month);
			_upgradeSectionPro2 = new UpgradeItemView(AppSubscriptionLevel.Pro2, XConvert.PeriodUnitsISO8601_1Month);
			_upgradeSectionPro3 = new UpgradeItemView(AppSubscriptionLevel.Pro3, XConvert.PeriodUnitsISO8601_1Month);

            int y = 0;
            SetCellView(y++, 0, _titleLayout);
            SetCellView(y++, 0, _txtBestFor);
            SetCellView(y++, 0, _txtDescription);
            SetCellView(y++, 0, _upgradeSectionPro1);
            SetCellView(y++, 0, _upgradeSectionPro2);
            SetCellView(y++, 0, _upgradeSectionPro3);
        }

        /// <summary>
        /// Resets the stored purchase before a new round of SetBillingData calls, so the
        /// multiple-subscriptions assertion only compares purchases from the same round.
        /// </summary>
        public override void ClearBillingData()
        {
            _purchasedBillingItem = null;
            _purchased = null;

            _upgradeSectionPro1.ClearBillingData();
            _upgradeSectionPro2.ClearBillingData();
			_upgradeSectionPro3.ClearBillingData();
        }

        public override void SetBillingData(XInAppBillingItem? billingItem, XInAppBillingPurchase? purchased, AppSubscriptionLevel subsLevel)
        {
            // A null purchase leaves the stored one untouched, so feeding Pro3, then Pro2, then
            // Pro1 keeps whichever tier is actually owned.
            if (purchased != null)
            {
                // Only ever one subscription, defensive.
                XLog.Assert(_purchased == null, "Multiple subscriptions detected!");

                _purchasedBillingItem = billingItem;
                _purchased = purchased;
            }

            // Every call is forwarded to a section whether or not it carries a purchase; levels
            // other than Pro1 to Pro3 are only logged.
            switch (subsLevel)
            {
                case AppSubscriptionLevel.Pro1:
                    _upgradeSectionPro1.SetBillingData(billingItem, purchased, subsLevel);
                    break;
				case AppSubscriptionLevel.Pro2:
	                _upgradeSectionPro2.SetBillingData(billingItem, purchased, subsLevel);
	                break;
				case AppSubscriptionLevel.Pro3:
	                _upgradeSectionPro3.SetBillingData(billingItem, purchased, subsLevel);
	                break;
				default:
                    XLog.Error($"Unsuported Pro Subscription level: {subsLevel}");
                    break;
            }
		}

		/// <summary>
		/// UpgradesPage subscribes to this and responds with ShowOrderInfo for the given item and
		/// purchase.
		/// </summary>
		public event Action<XInAppBillingItem, XInAppBillingPurchase>? RequestShowOrderInfo;
    }
}
