/*
 * Upgrades page that reflects the in-app billing state. It shows a caption while billing starts
 * up, an error or not-available message with a Retry button, or the inventory of upgrade cards
 * once products are known. UpdateViewState chooses among these and runs once on first appearance
 * and again on every billing event, so the page redraws whenever the inventory or purchases
 * change. ShowInventory rebuilds the layout from scratch each time, reusing the card views created
 * in InitUpgradeItems, and records the highest current subscription in _currentSubs. Clicks on
 * card buttons are handled in OnUIEvent, which either opens the store's subscription page or
 * starts a purchase.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Extras.InAppBilling;
using XLib.Threading;
using XLib.Views;
using BrameVan.BlindsAreUp.Views.Pages.Upgrades;
using BrameVan.BlindsAreUp.ViewModels;


namespace BrameVan.BlindsAreUp.Views.Pages
{
    public partial class UpgradesPage : XPageBaseView
    {
        XLinearLayoutView? _pageLayout;
        XTextView? _txtCaption;
        XTableLayoutView? _retryView;
        XCustomButton2? _btnManageSubscriptions;
        UpgradeItemView? _upgradeProBetaReward;
        UpgradeItemView? _upgrade1;
        UpgradeItemView? _upgradeSubsNoAds;
        UpgradeItemProView? _upgradeSubsPro;
        XInAppBillingPurchase? _currentSubs;

        /// <summary>
        /// This is static so a new page instance can find and remove the handler registered by the
        /// previous one; without it, each rebuilt page would stay subscribed to the static billing
        /// event and keep receiving updates.
        /// </summary>
        static EventHandler<XInAppBillingEventArgs>? _XInAppBilling_BillingEvent = null;

        public UpgradesPage(XPageViewType pageView, XPagesViewModel pagesModel)
            : base(pageView, pagesModel)
        {
            // The page's handler replaces any earlier one, so only the newest page stays attached
            // to BillingEvent.
            if (_XInAppBilling_BillingEvent != null)
            {
                // Unsubscribe any previous event instance
                XInAppBilling.BillingEvent -= _XInAppBilling_BillingEvent;
            }
            _XInAppBilling_BillingEvent = XInAppBilling_BillingEvent;

            _pageLayout = new XLinearLayoutView("XUpgradesView-_mainView") { WidthFillParent = true, VerticalScrolling = true, Padding = new XThickness(0, 6, 0, 0) };
            // Whatever AddLoadingMessage adds is removed by the first UpdateViewState, because
            // each of its display paths clears the layout.
            AddLoadingMessage(_pageLayout);

            InitUpgradeItems();

            this.Title = "Upgrades";
            this.ContentView = _pageLayout;

            //Subscribe to the static events
            XInAppBilling.BillingEvent += _XInAppBilling_BillingEvent;
            // Both static subscriptions are removed again in OnDeviceDestroy.
            XPlatform.DeviceDestroy += OnDeviceDestroy;
        }

        protected override void InitButtonBarButtons()
        {
            // The Manage Subscriptions button exists only on Android or in debug builds, and it
            // starts hidden. ShowInventory can make it visible, and the caption and not-available
            // views hide it again.
            if (XLib.XPlatform.IsAndroid || XLog.IsDebug)
            {
                ButtonBar.AddEmptySpace();
                _btnManageSubscriptions = ButtonBar.AddImageButton("Manage Subscriptions", "ic_android_black_36dp.png", null, 1f);
                _btnManageSubscriptions.ImagePadding = new XThickness(0, 8, 6, 8);
                _btnManageSubscriptions.Click += (sender, e) => ShowPlayStoreManageSubscriptions();
                _btnManageSubscriptions.Visible = false;
            }
            else
            {
                base.InitButtonBarButtons();
            }
        }

        private void ShowPlayStoreManageSubscriptions()
        {
            // In debug builds on other platforms the button exists but only shows a message.
            if (XPlatform.IsAndroid)
            {
                XPlatform.TryOpenWithDefaultApp("https://play.google.com/store/account/subscriptions");
            }
            else
            {
                XMessageBox.ShowMessage("Manage Subscriptions not supported");
            }
        }

        void InitUpgradeItems()
        {
            // These views are created once and reused by every ShowInventory call, which only
            // updates their billing data and re-adds them. The beta reward card is a Pro3 item,
            // the first NoAds card is created without a period, and the second carries a one-year
            // period.
            _upgradeProBetaReward = new(AppSubscriptionLevel.Pro3);
            _upgrade1 = new(AppSubscriptionLevel.NoAds);
            _upgradeSubsNoAds = new(AppSubscriptionLevel.NoAds, "P1Y");

            _upgradeProBetaReward.Click += UpgradeItem_Click;
            _upgrade1.Click += UpgradeItem_Click;
            _upgradeSubsNoAds.Click += UpgradeItem_Click;

            _upgradeSubsPro = new UpgradeItemProView();

            _upgradeSubsPro.RequestShowOrderInfo += (i, p) => ShowOrderInfo(i, p);
        }

        protected override void OnFirstAppearanceBackgroundThread()
        {
            // UpdateViewState touches views, so it has to run on the UI thread.
            XObject.RunOnUIThreadAndWait(() => UpdateViewState()); //Don't return until all is updated
        }

        void XInAppBilling_BillingEvent(object? sender, XInAppBillingEventArgs e)
        {
            bool hasErrorMessage = e.HasErrorMessage;

            // Exceptions are logged rather than propagated, so a failure in this page does not
            // escape into the code raising the billing event.
            try
            {
                UpdateViewState();
            }
            catch (Exception ex) { XLog.Error(ex); }
        }

        /// <summary>
        /// Removes both static subscriptions so the static events stop calling into this page.
        /// </summary>
        void OnDeviceDestroy()
        {
            XPlatform.DeviceDestroy -= OnDeviceDestroy;
            XInAppBilling.BillingEvent -= _XInAppBilling_BillingEvent;
        }

        void UpdateViewState()
        {
            // Layout is suspended while the page contents are swapped and resumed in finally, so
            // an exception or the early return below still resumes it.
            SuspendLayout(null);

            try
            {
                // Known products take priority over every status: if items are already loaded, the
                // inventory is shown even while a refresh reports Initialising or Failed.
                if (XInAppBilling.AvailableItems.Count > 0)
                {
                    ShowInventory();
                    return;
                }

                // Without items, the checks run in this order: no native billing; billing setup in
                // progress or failed; then the product query in progress, failed or done.
                // Initialised with zero items still goes to ShowInventory, which falls back to a
                // message.
                if (XInAppBilling.NativeInAppBilling == null)
                {
                    ShowUpgradesNotAvailable();
                }
                else if (XInAppBilling.IabStatus == XInAppBillingStatus.Initialising)
                {
                    this.ShowCaption("Initialising...");
                }
                else if (XInAppBilling.IabStatus == XInAppBillingStatus.Failed)
                {
                    ShowErrorRetryInternet("There was a problem retrieving upgrades for this device.");
                }
                else if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Initialising)
                {
                    this.ShowCaption("Retrieving upgrades...");
                }
                else if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Failed)
                {
                    ShowErrorRetryInternet("There was a problem retrieving upgrades for this device.");
                }
                else if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Initialised)
                {
                    ShowInventory();
                }
                else
                {
                    XLog.Error("Invalid upgrade view state.");
                    ShowUpgradesNotAvailable();
                }
            }
            catch (Exception ex) { XLog.Error(ex); }
            finally
            {
                ResumeLayout(null);
            }
        }

        /// <summary>
        /// Replaces the whole page with the single caption view and hides the Manage Subscriptions
        /// button.
        /// </summary>
        void ShowCaption(string text)
        {
            _pageLayout.Clear();
            _pageLayout.Add(CaptionTextView(text));

            if (_btnManageSubscriptions != null)
                _btnManageSubscriptions.Visible = false;
        }

        void ShowErrorRetryInternet(string message)
        {
            // ShowCaption clears the layout, so the Retry view has to be added after it.
            if (!XPlatform.IsNetworkAvailable())
                ShowCaption("No internet connection");
            else
                ShowCaption("Sorry!\n" + message);

            _pageLayout.Add(RetryButton());
        }

        void ShowUpgradesNotAvailable()
        {
            _pageLayout.Clear();
            _pageLayout.Add(CaptionTextView("Upgrades not available."));
            _pageLayout.Add(RetryButton());

            if (_btnManageSubscriptions != null)
                _btnManageSubscriptions.Visible = false;
        }

        /// <summary>
        /// Reuses one caption view, creating it on first use. Each show method clears the layout
        /// before adding it, so the same instance is never added twice.
        /// </summary>
        XTextView? CaptionTextView(string caption)
        {
            if (_txtCaption == null)
            {
                _txtCaption = new XTextView() { Font = { Bold = true }, WidthFillParent = true };
                _txtCaption.TextAlign = XContentAlignment.MiddleCenter;
            }

            _txtCaption.Text = caption;

            return _txtCaption;
        }

        XView? RetryButton()
        {
            if (_retryView == null)
            {
                // Retry starts an inventory refresh without awaiting it; the page is redrawn by
                // UpdateViewState on the next billing event.
                XCustomButton retryButton = new XCustomButton("Retry", () => XInAppBilling.RefreshInventoryAsync());

                _retryView = new XTableLayoutView() { WidthFillParent = true };
                _retryView.Add(retryButton);
                _retryView.SetCellAlignment(retryButton, XContentAlignment.MiddleCenter);
            }

            return _retryView;
        }

        void ShowInventory()
        {
            var availableItems = XInAppBilling.AvailableItems;
            if (availableItems == null
                || availableItems.Count == 0)
            {
                if (!XPlatform.IsNetworkAvailable())
                {
                    ShowErrorRetryInternet("No internet connection");
                }
                else
                {
                    ShowUpgradesNotAvailable();
                }
                return;
            }
            // Ad consent is checked before any purchases are looked up, so when CanShowAds is
            // false no card is shown, owned ones included.
            if (!XAdsConsent.CanShowAds.Value)
            {
                // If user has removed ourselves as an Ad Provider in their Google Account settings, AND has not paid for an upgrade,
                // BUT is still using the app (shouldn't really happen), then show the Upgrades Not Available message
                ShowUpgradesNotAvailable();
                return;
            }

            _pageLayout.Clear();

            var anyShown = false;


            // Beta Tester Reward
            var purchasedBeta21TestDriverReward = XInAppBilling.GetPurchasedItem("inapp_pro3_beta_reward");
            // The beta reward card appears when this build offers it or when the reward is already
            // owned, but only if the store still lists the product.
            if ((AppConfig.IsBetaVersion && AppConfig.OfferPro3BetaTesterReward) || purchasedBeta21TestDriverReward != null)
            {
                var beta21TestDriverReward = XInAppBilling.GetAvailableItem("inapp_pro3_beta_reward");
                if (beta21TestDriverReward != null)
                    AddProBetaReward(beta21TestDriverReward, purchasedBeta21TestDriverReward);
            }


            // No Ads one off purchased
            var purchasedUpgrade1 = XInAppBilling.GetPurchasedItem(AppConfig.PRODUCTID_UPGRADE1);
            var purchasedSubsNoAds = XInAppBilling.GetPurchasedItem(AppConfig.PRODUCTID_SUBS_NOADS_1Y);

            // An owned one-off No Ads purchase replaces the yearly No Ads subscription card;
            // otherwise the subscription card is offered.
            if (purchasedUpgrade1 != null)
            {
                var upgrade1 = XInAppBilling.GetAvailableItem(AppConfig.PRODUCTID_UPGRADE1);
                if (upgrade1 != null)
                    AddUpgrade1(upgrade1, purchasedUpgrade1);
            }
            else
            {
                var subsNoAds = XInAppBilling.GetAvailableItem(AppConfig.PRODUCTID_SUBS_NOADS_1Y);
                if (subsNoAds != null)
                    AddSubsItem(_upgradeSubsNoAds, subsNoAds, purchasedSubsNoAds, AppSubscriptionLevel.NoAds);
                if (purchasedSubsNoAds != null)
                    anyShown = true;
            }


            XInAppBillingPurchase? purchasedProSubsLevel1 = null;
            XInAppBillingPurchase? purchasedProSubsLevel2 = null;
            XInAppBillingPurchase? purchasedProSubsLevel3 = null;

            anyShown = true;
            {
                // Pro subs items
                var subsPro1 = XInAppBilling.GetAvailableItem(AppConfig.PRODUCTID_SUBS_PRO1_1M);
                var subsPro2 = XInAppBilling.GetAvailableItem(AppConfig.PRODUCTID_SUBS_PRO2_1M);
                var subsPro3 = XInAppBilling.GetAvailableItem(AppConfig.PRODUCTID_SUBS_PRO3_1M);
                purchasedProSubsLevel1 = XInAppBilling.GetPurchasedItem(AppConfig.PRODUCTID_SUBS_PRO1_1M);
                purchasedProSubsLevel2 = XInAppBilling.GetPurchasedItem(AppConfig.PRODUCTID_SUBS_PRO2_1M);
                purchasedProSubsLevel3 = XInAppBilling.GetPurchasedItem(AppConfig.PRODUCTID_SUBS_PRO3_1M);

                // The Pro card is cleared before being refilled so its stored purchase is reset,
                // and tiers are fed highest first. A tier missing from the store is still passed,
                // with a null item.
                _upgradeSubsPro.ClearBillingData();
                _upgradeSubsPro.SetBillingData(subsPro3, purchasedProSubsLevel3, AppSubscriptionLevel.Pro3);
                _upgradeSubsPro.SetBillingData(subsPro2, purchasedProSubsLevel2, AppSubscriptionLevel.Pro2);
                _upgradeSubsPro.SetBillingData(subsPro1, purchasedProSubsLevel1, AppSubscriptionLevel.Pro1);
                _pageLayout.Add(_upgradeSubsPro);
            }

            // The highest owned subscription wins; for example, owning Pro2 and the No Ads
            // subscription gives Pro2. A one-off No Ads purchase is never counted here.
            _currentSubs = purchasedProSubsLevel3 ?? purchasedProSubsLevel2 ?? purchasedProSubsLevel1 ?? purchasedSubsNoAds;


            if (_pageLayout.ChildViewCount == 0)
            {
                // Something went wrong and no upgraded were added - show no upgrades available message
                if (!XPlatform.IsNetworkAvailable())
                {
                    ShowErrorRetryInternet("No internet connection");
                }
                else
                {
                    ShowUpgradesNotAvailable();
                }
            }
            else
            {
                //The manage subscriptions button will take us to android to use the play store to downgrade / refund etc.
                if (_btnManageSubscriptions != null)
                    _btnManageSubscriptions.Visible = anyShown;
            }
        }

        /// <summary>
        /// The beta reward is always presented as Pro3.
        /// </summary>
        void AddProBetaReward(XInAppBillingItem item, XInAppBillingPurchase? billing)
        {
            _upgradeProBetaReward.SetBillingData(item, billing, AppSubscriptionLevel.Pro3);
            _pageLayout.Add(_upgradeProBetaReward);
        }

        void AddUpgrade1(XInAppBillingItem? billingItemUpgrade1, XInAppBillingPurchase? purchased)
        {
            if (!XLog.AssertNotNull(billingItemUpgrade1, nameof(billingItemUpgrade1)))
                return;

            if (billingItemUpgrade1.ProductId == "android.test.purchased")
                billingItemUpgrade1.Title = "No Ads";

            // The title and icon are set on the billing item object itself before it is handed to
            // the card.
            billingItemUpgrade1.Icon = AppConfig.NoAdsIcon;
            _upgrade1.SetBillingData(billingItemUpgrade1, purchased, AppSubscriptionLevel.NoAds);

            _pageLayout.Add(_upgrade1);
        }

        /// <summary>
        /// This is called once, for the yearly No Ads subscription card. A null item is logged by
        /// AssertNotNull and the card is not added.
        /// </summary>
        void AddSubsItem(UpgradeItemBaseView upgradeItemView, XInAppBillingItem? billingItemSubsNoAds, XInAppBillingPurchase? purchased, AppSubscriptionLevel subsLevel)
        {
            if (!XLog.AssertNotNull(billingItemSubsNoAds, nameof(billingItemSubsNoAds)))
                return;

            upgradeItemView.SetBillingData(billingItemSubsNoAds, purchased, subsLevel);

            _pageLayout.Add(upgradeItemView);
        }

        /// <summary>
        /// Card clicks open the order details only for an owned item, meaning both the BillingItem
        /// and PurchaseItem properties are set, and only when the click did not come from a button.
        /// Otherwise Handled is set to false, leaving the event for other handling.
        /// </summary>
        void UpgradeItem_Click(object? sender, XViewUIEventArgs e)
        {
            XInAppBillingItem? billingItem = e.View.GetProperty("BillingItem") as XInAppBillingItem;
            XInAppBillingPurchase? purchase = e.View.GetProperty("PurchaseItem") as XInAppBillingPurchase;

            if (billingItem == null || purchase == null || e.OriginatingView is XCustomButton)
            {
                e.Handled = false;
                return;
            }

            ShowOrderInfo(billingItem, purchase);
        }

        public override bool CanCancelUIEvent
        {
            get { return true; }
        }

        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            if (e.EventType == XViewUIEventType.Click)
            {
                XCustomButton? button = e.OriginatingView as XCustomButton;
                if (button != null)
                {
                    // The Manage Subscription button is recognised by its exact text, line break
                    // included, so changing that label stops this match.
                    if (button.Text == "Manage\nSubscription")
                    {
                        ShowPlayStoreManageSubscriptions();
                        e.Handled = true;
                        return;
                    }
                    else
                    {
                        // Other buttons carry the product to buy in their ProductId property. The
                        // second argument is the product ID of the currently owned subscription
                        // from _currentSubs, or null when there is none.
                        var productId = button.StringProperty("ProductId");
                        if (button != null && productId != null)
                        {
                            XInAppBilling.BeginPurchaseAsync(productId, _currentSubs?.ProductId);
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }

            // Clicks not handled here, including buttons without a ProductId, go on to the base
            // page.
            base.OnUIEvent(e);
        }
    }
}
