/*
 * Builds and refreshes one upgrade card in the upgrades page. The constructor styles the card from
 * its subscription level and period, builds the child views, then renders the empty state. While
 * no billing data exists, every part is hidden. SetBillingData stores the store item and any
 * purchase, then OnBillingDataChanged rebuilds the card. It picks texts by product id and shows a
 * price, a Buy button or a purchase status, depending on whether billing is still initialising and
 * on the purchase's state. CreateParts must run before any refresh, because the refresh writes
 * into the views it creates.
 */
using XLib;
using XLib.Drawing;
using XLib.Extras.InAppBilling;
using XLib.Views;
using System;
using System.Drawing;

namespace BrameVan.BlindsAreUp.Views.Pages.Upgrades
{
    public partial class UpgradeItemView : UpgradeItemBaseView
    {
        /// <summary>
        /// Stays null until SetBillingData supplies an item; while null, OnBillingDataChanged hides
        /// the card's contents.
        /// </summary>
        XInAppBillingItem _billingItem = null;
        /// <summary>
        /// Null means the item has not been purchased, which leads to the Buy button instead of a
        /// status message; a non-null value selects the pending, verification or active status.
        /// </summary>
        XInAppBillingPurchase _purchase = null;
        /// <summary>
        /// Level and period are fixed at construction and decide the card's kind (no-ads, beta
        /// reward or paid level), its colours and its grid layout.
        /// </summary>
        AppSubscriptionLevel _subscriptionLevel;
        String _subscriptionPeriod;
        XTextView _txtTitle;
        XTextView _txtBestFor;
        XTextView _txtDescription;
        XTextView _txtPrice;
        XCustomButton _btnBuy;
        XTextView _txtPurchaseStatus;


        // IsNoAdsItem
        //
        bool IsNoAdsItem
        {
            get { return _subscriptionLevel == AppSubscriptionLevel.NoAds; }
        }

        // IsSubscription
        //
        bool IsSubscription
        {
            get { return !String.IsNullOrEmpty(_subscriptionPeriod); }
        }

        // IsProBetaReward
        //
        bool IsProBetaReward
        {
            // A Pro3 card created without a period is the beta reward; a Pro3 card with a period,
            // such as a monthly one, is an ordinary paid subscription card.
            get { return _subscriptionLevel == AppSubscriptionLevel.Pro3 && String.IsNullOrEmpty(_subscriptionPeriod); }
        }


        // UpgradeItemView
        //
        public UpgradeItemView(AppSubscriptionLevel subscriptionLevel, String subscriptionPeriod = null)
        {
            // Both fields must be set before the IsNoAdsItem and IsProBetaReward checks below,
            // which read them.
            _subscriptionLevel = subscriptionLevel;
            _subscriptionPeriod = subscriptionPeriod;
            // No-ads and beta reward cards keep the base margins; every other level gets a 1-pixel
            // top border and 6 pixels of top padding, which separate it from the card above.
            if (IsNoAdsItem)
            {
                BackColor = Theme.NoAdsUpgradeItemBackColor;
            }
            else if (IsProBetaReward)
            {
                BackColor = Theme.ProUpgradeItemBackColor;
            }
            else
            {
                BackColor = Theme.ProUpgradeItemBackColor;
                MarginsAll = 0;
                Borders = new XThickness(0, 1, 0, 0);
                BorderColor = Theme.LightBorderColor;
                Padding = new XThickness(0, 6, 0, 0);
            }
            // With _billingItem still null, this refresh hides all parts until SetBillingData
            // supplies real data.
            CreateParts();
            OnBillingDataChanged();
        }


        /// <summary>
        /// Does nothing, so any previously set item, purchase and displayed text stay in place.
        /// </summary>
        public override void ClearBillingData()
        {
        }


        public override void SetBillingData(XInAppBillingItem billingItem, XInAppBillingPurchase purchaseItem, AppSubscriptionLevel subscriptionLevel)
        {
            // A null item is logged and ignored, leaving the old state; a null purchaseItem is
            // accepted and means "not purchased".
            if (!XLog.AssertArgumentNotNull(billingItem, "billingItem", "SetBillingData")) { return; }

            _billingItem = billingItem;
            _purchase = purchaseItem;
            // Exposes the item, the purchase and the button's product id as named properties, for
            // code outside this class to read.
            SetProperty("BillingItem", billingItem);
            SetProperty("PurchaseItem", purchaseItem);
            _btnBuy.SetProperty("ProductId", billingItem.ProductId);

            OnBillingDataChanged();
        }


        protected virtual void CreateParts()
        {
            XView iconView;
            // For a no-ads card the icon is a square bitmap 1.5 times the font height; a 20-pixel
            // font gives a 30×30 icon. A beta reward card has no icon, and paid levels get a Pro
            // badge.
            if (IsNoAdsItem)
            {
                int iconPixels = (int)(FontSizePixels * 1.5);
                var iconSizePixels = new Size(iconPixels, iconPixels);
                iconView = new XBitmapView(AppConfig.NoAdsIcon, iconSizePixels);
                iconView.Margins = new XThickness(6, 0, 6, 6);
            }
            else if (IsProBetaReward)
            {
                iconView = null;
            }
            else
            {
                iconView = CreateProBadge(Font.Size * 1.5f);
            }

            _txtTitle = CreateTitleTextView();
            _txtBestFor = CreateBestForTextView();

            _txtDescription = CreateDescriptionTextView();

            _txtPrice = new XTextView();
            _txtPrice.Font.Size = _fontSizeSmaller;
            _txtPrice.Margins = new XThickness(0, 0, 6, 0);
            _txtPrice.TextAlign = XContentAlignment.MiddleRight;
            _txtPrice.WordWrap = false;

            _btnBuy = new XCustomButton("Buy");
            _btnBuy.Font.Size = _fontSizeSmaller;
            _btnBuy.BoldFont = true;
            _btnBuy.Margins = new XThickness(6, 3, 6, 6);
            _btnBuy.Padding = new XThickness(10, 3, 10, 6);

            _txtPurchaseStatus = new XTextView();
            _txtPurchaseStatus.Font.Size = _fontSizeSmaller;
            _txtPurchaseStatus.BoldFont = true;
            _txtPurchaseStatus.TextAlign = XContentAlignment.MiddleCenter;
            _txtPurchaseStatus.Margins = new XThickness(6, 0, 6, 6);
            _txtPurchaseStatus.Padding = new XThickness(6, 0);
            _txtPurchaseStatus.BordersAll = 1;
            _txtPurchaseStatus.BorderColor = Theme.LightBorderColor;

            // Stacks the status text above the Buy button in one cell; OnBillingDataChanged leaves
            // at most one of the two visible, so they share the same place.
            var viewButtonOrStatus = new XTableLayoutView();
            viewButtonOrStatus.SetCellView(0, 0, _txtPurchaseStatus, XContentAlignment.BottomRight);
            viewButtonOrStatus.SetCellView(1, 0, _btnBuy, XContentAlignment.TopRight);

            // No-ads and beta reward cards use three rows: icon and title with the price, best-for
            // text with the button or status, and the description across both columns.
            if (IsNoAdsItem || IsProBetaReward)
            {
                XTableLayoutView iconAndTitleView = new XTableLayoutView();
                iconAndTitleView.SetCellView(0, 0, iconView);
                iconAndTitleView.SetCellView(0, 1, _txtTitle);
                iconAndTitleView.SetColumnWidths(-1, -2);

                SetCellView(0, 0, iconAndTitleView);
                SetCellView(0, 1, _txtPrice);
                SetCellView(1, 0, _txtBestFor);
                SetCellView(1, 1, viewButtonOrStatus);
                SetCellView(2, 0, _txtDescription);
                SetColSpan(_txtDescription, 2);
            }
            else
            {
                // Paid-level cards use two rows with no best-for view; the title is pulled down
                // onto the description so that the two read as one block.
                _txtTitle.TextAlign = XContentAlignment.BottomLeft;
                _txtTitle.Margins = _txtTitle.Margins.WithBottomSetTo(0);
                _txtDescription.Margins = _txtDescription.Margins.WithTopSetTo(3);
                viewButtonOrStatus.Margins = viewButtonOrStatus.Margins.WithBottomSetTo(6);

                SetCellView(0, 0, _txtTitle);
                SetCellView(0, 1, _txtPrice);
                SetCellView(1, 0, _txtDescription);
                SetCellView(1, 1, viewButtonOrStatus);
            }

            SetColumnWidths(-2, -1);
        }


        // OnBillingDataChanged
        //
        void OnBillingDataChanged()
        {
            // The many text and visibility changes below are bracketed by SuspendLayout and
            // ResumeLayout.
            SuspendLayout();
            if (_billingItem == null)
            {
                // Placeholder texts are set, but every part is hidden until real data arrives.
                Boolean showStuff = false;

                _txtTitle.Text = "[Title]";
                _txtTitle.Visible = showStuff;

                _txtDescription.Text = "[Description]";
                _txtDescription.Visible = showStuff;

                _txtPrice.Text = "[Price]";
                _txtPrice.Visible = showStuff;

                _btnBuy.Visible = showStuff;

                _txtPurchaseStatus.Text = "[Status]";
                _txtPurchaseStatus.Visible = showStuff;
            }
            else
            {
                String productId = _billingItem.ProductId;
                string title, bestfor, description;
                // The one-time upgrade id and the yearly no-ads subscription both show the no-ads
                // texts; an unknown id is logged and falls back to the store's own title and
                // description.
                if (productId == AppConfig.PRODUCTID_UPGRADE1 || productId == "subs_noads_1y")
                {
                    GetTitleDescription(AppSubscriptionLevel.NoAds, out title, out bestfor, out description);
                }
                else if (productId == "subs_pro1_1m")
                {
                    GetTitleDescription(AppSubscriptionLevel.Pro1, out title, out bestfor, out description);
                }
                else if (productId == "subs_pro2_1m")
                {
                    GetTitleDescription(AppSubscriptionLevel.Pro2, out title, out bestfor, out description);
                }
                else if (productId == "subs_pro3_1m")
                {
                    GetTitleDescription(AppSubscriptionLevel.Pro3, out title, out bestfor, out description);
                }
                else if (productId == "inapp_pro3_beta_reward")
                {
                    title = "Pro Tournament 200\nBeta Tester Reward";
                    bestfor = "Thanks for being a Beta Tester!";
                    description = "Permanently unlocks all Pro Tournament 200 features.";
                    // An unclaimed reward explains how to claim it, and a claimed one says that no
                    // other subscription is needed.
                    if (_purchase == null)
                    {
                        description += "\n\n* You can claim this upgrade by redeeming a Promotional Voucher provided by the developer.";
                    }
                    else
                    {
                        description += "\n\nIMPORTANT: There is no need to buy or renew any other Upgrade subscription.";
                    }
                }
                else
                {
                    XLog.InternalError("OnBillingDataChanged: Unknown Billing Item '" + _billingItem.Title + "'");
                    title = _billingItem.Title;
                    bestfor = "";
                    description = _billingItem.Description;
                }

                _txtTitle.Text = title;
                _txtBestFor.Text = bestfor;
                _txtDescription.Text = description;
                _txtTitle.Visible = true;
                _txtDescription.Visible = true;

                // Everything is hidden first, so that nothing shown by an earlier call lingers;
                // only the parts that apply are shown again below.
                _txtPrice.Visible = false;
                _btnBuy.Visible = false;
                _txtPurchaseStatus.Visible = false;

                // While the store is still initialising, only "Updating..." is shown, with no
                // price and no button.
                if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Initialising)
                {
                    ShowPurchaseStatus("Updating...", ForeColor);
                }
                else
                {
                    // Subscriptions always show their price, and in-app items show it only until
                    // purchased; a purchased in-app item shows "Purchased / Thank You!" and no
                    // price.
                    if (_billingItem.IsSubscription ||
                        (_billingItem.IsInApp && _purchase == null))
                    {
                        ShowPrice();
                    }

                    // The order of these checks matters: a pending purchase shows "Pending" before
                    // verification is checked, and only a verified purchase reaches the in-app or
                    // renewal checks.
                    if (_purchase == null)
                    {
                        ShowBuyButton();
                    }
                    else if (_purchase.IsPending)
                    {
                        ShowPurchaseStatus("Purchase\nPending", ForeColor);
                    }
                    else if (!_purchase.IsVerified)
                    {
                        ShowPurchaseStatus("Purchase\nVerification\nFailed", PurchaseStatusColorBad);
                    }
                    else if (_billingItem.IsInApp)
                    {
                        ShowPurchaseStatus("Purchased\nThank You!", PurchaseStatusColorGood);
                    }
                    else if (!_purchase.IsAutoRenewing)
                    {
                        ShowPurchaseStatus("Subscription Active\nwill not renew", PurchaseStatusColorBad);
                    }
                    else
                    {
                        ShowPurchaseStatus("Subscription Active\nThank You!", PurchaseStatusColorGood);
                    }
                }

            }

            ResumeLayout();
        }


        // ShowPrice
        //
        void ShowPrice()
        {
            // The label depends on the period; a one-month item shows "<price> / month". An
            // unrecognised period is logged, and the bare price is shown.
            if (_billingItem.IsSubscription)
            {
                if (_billingItem.IsSubscription1Year)
                {
                    _txtPrice.Text = "Annual Subscription\n" + _billingItem.Price + " / year";
                }
                else if (_billingItem.IsSubscription1Month)
                {
                    _txtPrice.Text = _billingItem.Price + " / month";
                }
                else if (_billingItem.IsSubscription3Month)
                {
                    _txtPrice.Text = _billingItem.Price + " / 3 months";
                }
                else if (_billingItem.IsSubscription6Month)
                {
                    _txtPrice.Text = _billingItem.Price + " / 6 months";
                }
                else
                {
                    _txtPrice.Text = _billingItem.Price;
                    XLog.InternalError("Unrecognised subscription period: '" + _billingItem.SubscriptionPeriod + "'");
                }
                _txtPrice.Visible = true;
            }
            else
            {
                // The beta reward is redeemed by voucher, not bought, so no price is shown for it.
                if (_billingItem.ProductId == "inapp_pro3_beta_reward")
                {
                    _txtPrice.Text = "";
                    _txtPrice.Visible = false;
                }
                else
                {
                    _txtPrice.Text = _billingItem.Price;
                    _txtPrice.Visible = true;
                }
            }
        }


        // ShowBuyButton
        //
        void ShowBuyButton()
        {
            // OnBillingDataChanged calls this only when _purchase is null, so this branch is a
            // logged guard that just hides the button.
            if (_purchase != null)
            {
                XLog.InternalError("Shouldn't show Buy button for active subscription level.");
                _btnBuy.Visible = false;
            }
            else if (_billingItem.IsInApp)
            {
                if (_billingItem.ProductId == "inapp_pro3_beta_reward")
                {
                    // Don't show a Buy button for the Beta Tester Reward upgrade (it can only be activated by providing a Voucher).
                    _btnBuy.Visible = false;
                }
                else
                {
                    XLog.InternalError("Should no longer show the In-App Item Buy button!");
                    _btnBuy.Text = "Buy";
                    _btnBuy.Visible = true;
                }
            }
            else
            {
                // Compares the numeric values of this card's level and the app's current level: a
                // greater value gives "Upgrade", a smaller one gives "Downgrade", and an equal one
                // gives "Manage Subscription", each with its own button colour.
                int purchasedLevel = (int)_subscriptionLevel;
                int currentLevel = (int)AppConfig.SubscriptionLevel.Value;
                if (purchasedLevel > currentLevel)
                {
                    _btnBuy.Text = "Upgrade";
                    _btnBuy.ButtonColor = ButtonColorUpgrade;
                }
                else if (purchasedLevel < currentLevel)
                {
                    _btnBuy.Text = "Downgrade";
                    _btnBuy.ButtonColor = ButtonColorDowngrade;
                }
                else
                {
                    _btnBuy.Text = "Manage\nSubscription";
                    _btnBuy.ButtonColor = ButtonColorChangeSubscription;
                }
                _btnBuy.Visible = true;
            }
        }


        // ShowPurchaseStatus
        //
        void ShowPurchaseStatus(String statusText, System.Drawing.Color statusColor)
        {
            // Only the status view is changed here; callers rely on OnBillingDataChanged having
            // already hidden the price and the button.
            _txtPurchaseStatus.Text = statusText;
            _txtPurchaseStatus.ForeColor = statusColor;
            _txtPurchaseStatus.Visible = true;
        }


    }
}
