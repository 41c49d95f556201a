/*
 * Builds the Pro upgrade card: a header row, a "best for" line, the common Pro benefits, then one
 * UpgradeItemView for each of Pro1, Pro2 and Pro3. Billing data is routed by subscription level to
 * the matching child section. Any purchase is also remembered on the card itself. A click on the
 * card outside a button then raises RequestShowOrderInfo with that purchase, until
 * ClearBillingData resets the card and all three sections.
 */
using System;
using XLib;
using XLib.Drawing;
using XLib.Extras.InAppBilling;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Upgrades {
    public partial class UpgradeItemProView : UpgradeItemBaseView {
        public event Action<XInAppBillingItem, XInAppBillingPurchase> RequestShowOrderInfo;

        public UpgradeItemProView() : base() {
            BackColor = Theme.ProUpgradeItemBackColor;
            Padding = Padding.WithBottomSetTo(0);           // action button will have margin
            // Runs after the base constructor, so the derived font sizes used by the factories are
            // already set.
            Create();
        }

        void Create() {
            _proIconView = CreateProBadge(Font.Size * 1.5f);
            // Badge and title drop their bottom margins, and the "best for" line below drops its
            // top margin, so the header sits tight against that line.
            _proIconView.Margins = _proIconView.Margins.WithBottomSetTo(0);

            _txtTitle = CreateTitleTextView();
            _txtTitle.Text = "Tournament";
            _txtTitle.Margins = _txtTitle.Margins.WithBottomSetTo(0);
            // Title takes the badge's dark goldenrod color so the two read as one heading.
            _txtTitle.ForeColor = _proIconView.ForeColor;

            var txtSubscription = new XTextView("Monthly Subscription");
            txtSubscription.FontSize = _fontSizeSmaller;
            txtSubscription.TextAlign = XContentAlignment.BottomCenter;
            txtSubscription.MarginsAll = 6;

            _titleLayout = new XTableLayoutView();
            _titleLayout.SetCellView(0, 0, _proIconView);
            _titleLayout.SetCellView(0, 1, _txtTitle);
            _titleLayout.SetCellView(0, 2, txtSubscription);
            _titleLayout.SetColumnWidths(new float[] { -1, -2, -1 });

            _txtBestFor = CreateBestForTextView();
            _txtBestFor.Text = "For professional games and larger tournaments";
            _txtBestFor.Margins = _txtBestFor.Margins.WithTopSetTo(0);

            _txtDescription = CreateDescriptionTextView();
            _txtDescription.Text = GetProDescriptionBenefits();

            // Each section gets its level and the same "P1M" string, shared by all three.
            _upgradeSectionPro1 = new UpgradeItemView(AppSubscriptionLevel.Pro1, "P1M");
            _upgradeSectionPro2 = new UpgradeItemView(AppSubscriptionLevel.Pro2, "P1M");
            _upgradeSectionPro3 = new UpgradeItemView(AppSubscriptionLevel.Pro3, "P1M");

            // Stacks everything in a single column: header, "best for", description, then Pro1 to
            // Pro3 in order.
            int rowIdx = 0;
            SetCellView(rowIdx++, 0, _titleLayout);
            SetCellView(rowIdx++, 0, _txtBestFor);
            SetCellView(rowIdx++, 0, _txtDescription);
            SetCellView(rowIdx++, 0, _upgradeSectionPro1);
            SetCellView(rowIdx++, 0, _upgradeSectionPro2);
            SetCellView(rowIdx++, 0, _upgradeSectionPro3);
        }

        /// <summary>
        /// Forgets the remembered purchase, so clicks stop showing order info, and resets each
        /// child section.
        /// </summary>
        public override void ClearBillingData() {
            _purchasedBillingItem = null;
            _purchased = null;
            _upgradeSectionPro1.ClearBillingData();
            _upgradeSectionPro2.ClearBillingData();
            _upgradeSectionPro3.ClearBillingData();
        }

        /// <summary>
        /// A non-null purchase is stored with its billing item before the level is checked. The
        /// assert expects at most one purchase between clears. The data is then forwarded to the
        /// matching section whether or not a purchase exists. Levels other than Pro1 to Pro3 are
        /// only logged.
        /// </summary>
        public override void SetBillingData(XInAppBillingItem billingItem, XInAppBillingPurchase purchase, AppSubscriptionLevel subscriptionLevel) {
            if (purchase != null) {
                XLog.Assert(_purchased == null, "Multiple subscriptions detected!");
                _purchasedBillingItem = billingItem;
                _purchased = purchase;
            }
            switch (subscriptionLevel) {
            case AppSubscriptionLevel.Pro1:
                _upgradeSectionPro1.SetBillingData(billingItem, purchase, subscriptionLevel);
                break;

            case AppSubscriptionLevel.Pro2:
                _upgradeSectionPro2.SetBillingData(billingItem, purchase, subscriptionLevel);
                break;

            case AppSubscriptionLevel.Pro3:
                _upgradeSectionPro3.SetBillingData(billingItem, purchase, subscriptionLevel);
                break;

            default:
                XLog.Error($"Unsuported Pro Subscription level: {subscriptionLevel}");
                break;
            }
        }

        /// <summary>
        /// Clicks that start on a button are left to that button. Any other click shows order info,
        /// but only once both purchase and billing item are recorded.
        /// </summary>
        protected override void OnClick(XViewUIEventArgs e) {
            if (e.OriginatingView is XCustomButton) {
                return;     // buttons will take care of itselves
            }
            // click- show order info
            if (_purchased != null && _purchasedBillingItem != null) {
                RequestShowOrderInfo?.Invoke(_purchasedBillingItem, _purchased);
            }
        }
    }
}
