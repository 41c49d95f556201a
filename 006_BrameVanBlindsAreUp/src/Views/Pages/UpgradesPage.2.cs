using System;
using XLib;
using XLib.Drawing;
using XLib.Extras.InAppBilling;
using XLib.Views;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.Upgrades;

namespace BrameVan.BlindsAreUp.Views.Pages {
    public partial class UpgradesPage : XPageBaseView {
        /// <summary>
        /// The handler delegate is kept in a field so the same instance can be removed later; an
        /// earlier page's subscription is dropped first so billing events never reach two pages.
        /// </summary>
        public UpgradesPage(XPagesViewModel controlsViewModel) : base("UpgradesView", controlsViewModel) {
            if (_XInAppBilling_BillingEvent != null)
                XInAppBilling.BillingEvent -= _XInAppBilling_BillingEvent;
            _XInAppBilling_BillingEvent = XInAppBilling_BillingEvent;

            _pageLayout = new XLinearLayoutView("XUpgradesView-_mainView");
            _pageLayout.WidthFillParent = true;
            _pageLayout.VerticalScrolling = true;
            _pageLayout.Padding = new XThickness(0, 6, 0, 0);
            AddLoadingMessage(_pageLayout);

            InitUpgradeItems();

            Title = "Upgrades";
            ContentView = _pageLayout;

            // Subscribing after the layout and item views exist means a billing event can never
            // call UpdateViewState before _pageLayout is set.
            XInAppBilling.BillingEvent += _XInAppBilling_BillingEvent;
            // The billing subscription is dropped when the device is destroyed, so the static
            // event does not keep this page alive.
            XPlatform.DeviceDestroy += Instance_DeviceDestroy;
        }

        protected override void InitButtonBarButtons() {
            // The manage button is created hidden and only shown by ShowInventory once
            // subscriptions apply; other platforms get the base buttons unless debugging.
            if (XPlatform.IsAndroid || XLog.IsDebug) {
                ButtonBar.AddEmptySpace();    // left-align icon buttons

                _btnManageSubscriptions = ButtonBar.AddImageButton("Manage Subscriptions", "ic_android_black_36dp.png", null, 1.0f);
                _btnManageSubscriptions.ImagePadding = new XThickness(0, 8, 6, 8);
                _btnManageSubscriptions.Click += (s, e) => {
                    ShowPlayStoreManageSubscriptions();
                };
                _btnManageSubscriptions.Visible = false;
            } else {
                base.InitButtonBarButtons();
            }
        }

        void ShowPlayStoreManageSubscriptions() {
            if (XPlatform.IsAndroid) {
                XPlatform.TryOpenWithDefaultApp("https://play.google.com/store/account/subscriptions", null);
            } else {
                XMessageBox.ShowMessage("Manage Subscriptions not supported");
            }
        }

        private void InitUpgradeItems() {
            _upgradeProBetaReward = new UpgradeItemView(AppSubscriptionLevel.Pro3, null);
            _upgrade1 = new UpgradeItemView(AppSubscriptionLevel.NoAds, null);
            // The yearly plan replaces the one-off item on the page whenever the one-off item has
            // not been bought.
            _upgradeSubsNoAds = new UpgradeItemView(AppSubscriptionLevel.NoAds, "P1Y");   // can replace _upgrade1
            _upgradeProBetaReward.Click += UpgradeItem_Click;
            _upgrade1.Click += UpgradeItem_Click;
            _upgradeSubsNoAds.Click += UpgradeItem_Click;

            _upgradeSubsPro = new UpgradeItemProView();
            _upgradeSubsPro.RequestShowOrderInfo += (i, p) => {
                ShowOrderInfo(i, p);
            };
        }

        /// <summary>
        /// Billing state is read on the UI thread because UpdateViewState rebuilds views.
        /// </summary>
        protected override void OnFirstAppearanceBackgroundThread() {
            XObject.RunOnUIThreadAndWait(() => {
                UpdateViewState();
            });
        }

        /// <summary>
        /// Billing events can arrive in any state, so exceptions are logged here instead of
        /// escaping into the billing code.
        /// </summary>
        void XInAppBilling_BillingEvent(object sender, XInAppBillingEventArgs e) {
            var hasError = e.HasErrorMessage;
            try {
                UpdateViewState();
            } catch (Exception ex) {
                XLog.Error(ex);
            }
        }

        void Instance_DeviceDestroy() {
            XInAppBilling.BillingEvent -= _XInAppBilling_BillingEvent;
        }

        /// <summary>
        /// The order matters: cached items win over any status, a missing native billing means no
        /// store, then setup status is checked before inventory status.
        /// </summary>
        void UpdateViewState() {
            // Layout is suspended while the page is cleared and refilled and always resumed in
            // finally, even if building fails.
            SuspendLayout();
            try {
                if (XInAppBilling.AvailableItems.Count > 0) {
                    ShowInventory();
                } else if (XInAppBilling.NativeInAppBilling == null) {
                    ShowUpgradesNotAvailable();
                } else if (XInAppBilling.IabStatus == XInAppBillingStatus.Loading) {
                    ShowCaption("Initialising...");
                } else if (XInAppBilling.IabStatus == XInAppBillingStatus.Error) {
                    ShowErrorRetryInternet("There was a problem retrieving upgrades for this device.");
                } else if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Loading) {
                    ShowCaption("Retrieving upgrades...");
                } else if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Error) {
                    ShowErrorRetryInternet("There was a problem retrieving upgrades for this device.");
                } else if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.OK) {
                    ShowInventory();
                } else  {
                    XLog.Error("Invalid upgrade view state.");
                    ShowUpgradesNotAvailable();
                }
            } catch (Exception ex) {
                XLog.Error(ex);
            } finally {
                ResumeLayout();
            }
        }

        void ShowCaption(string text) {
            _pageLayout.Clear();
            _pageLayout.Add(CaptionTextView(text));
            if (_btnManageSubscriptions != null)
                _btnManageSubscriptions.Visible = false;
       }

        /// <summary>
        /// The retry button is added after ShowCaption, which clears the page, so it appears below
        /// the message.
        /// </summary>
        void ShowErrorRetryInternet(string errorMessage) {
            if (!XPlatform.IsNetworkAvailable()) {
                ShowCaption("No internet connection");
            } else {
                ShowCaption("Sorry!\n" + errorMessage);
            }
            _pageLayout.Add(RetryButton());
        }

        void ShowUpgradesNotAvailable() {
            _pageLayout.Clear();
            _pageLayout.Add(CaptionTextView("Upgrades not available."));
            _pageLayout.Add(RetryButton());
            if (_btnManageSubscriptions != null)
                _btnManageSubscriptions.Visible = false;
        }

        /// <summary>
        /// One caption view is reused, so adding it again after Clear shows only the latest text.
        /// </summary>
        XTextView CaptionTextView(string text) {
            if (_txtCaption == null) {
                _txtCaption = new XTextView();
                _txtCaption.Font.Bold = true;
                _txtCaption.WidthFillParent = true;
                _txtCaption.TextAlign = XContentAlignment.MiddleCenter;
            }
            _txtCaption.Text = text;
            return _txtCaption;
        }

        XView RetryButton() {
            if (_retryView == null) {
                // Retry starts a fresh inventory refresh; the page updates when the resulting
                // billing event arrives.
                var btnRetry = new XCustomButton("Retry", XInAppBilling.RefreshInventoryAsync);
                _retryView = new XTableLayoutView();
                _retryView.WidthFillParent = true;
                _retryView.Add(btnRetry);
                _retryView.SetCellAlignment(btnRetry, XContentAlignment.MiddleCenter);
            }
            return _retryView;
        }

        void ShowInventory() {
            var availableItems = XInAppBilling.AvailableItems;
            if (availableItems == null || availableItems.Count == 0) {
                if (!XPlatform.IsNetworkAvailable()) {
                    ShowErrorRetryInternet("No internet connection");
                } else {
                    ShowUpgradesNotAvailable();
                }
                return;
            }
            // If ads are already off by configuration, no upgrades are offered.
            if (!AppConfig.CanShowAds.Value) {
                ShowUpgradesNotAvailable();
                return;
            }

            _pageLayout.Clear();

            bool subsSupported = false;

            var purchasedProBetaReward = XInAppBilling.GetPurchasedItem("inapp_pro3_beta_reward");
            // The beta reward is listed for beta builds, or for any build where it was already
            // bought so the owner still sees it.
            if (AppConfig.IsBetaVersion || purchasedProBetaReward != null) {
                var billingItemProBetaReward = XInAppBilling.GetAvailableItem("inapp_pro3_beta_reward");
                if (billingItemProBetaReward != null) {
                    AddProBetaReward(billingItemProBetaReward, purchasedProBetaReward);
                }
            }

            var purchasedUpgrade1 = XInAppBilling.GetPurchasedItem(AppConfig.PRODUCTID_UPGRADE1);
            var purchasedNoAdsSubs = XInAppBilling.GetPurchasedItem("subs_noads_1y");
            // Once the one-off item is bought, only it is listed and the yearly plan is hidden;
            // otherwise the yearly plan is offered instead.
            if (purchasedUpgrade1 != null) {
                var billingItemUpgrade1 = XInAppBilling.GetAvailableItem(AppConfig.PRODUCTID_UPGRADE1);
                if (billingItemUpgrade1 != null) {
                    AddUpgrade1(billingItemUpgrade1, purchasedUpgrade1);
                }
            } else {
                var subsItemNoAds = XInAppBilling.GetAvailableItem("subs_noads_1y");
                if (subsItemNoAds != null) {
                    AddSubsItem(_upgradeSubsNoAds, subsItemNoAds, purchasedNoAdsSubs, AppSubscriptionLevel.NoAds);
                }
                if (purchasedNoAdsSubs != null) {
                    subsSupported = true;
                }
            }


            XInAppBillingItem subsItemPro1 = null;
            XInAppBillingItem subsItemPro2 = null;
            XInAppBillingItem subsItemPro3 = null;
            XInAppBillingPurchase purchasedSubsPro1 = null;
            XInAppBillingPurchase purchasedSubsPro2 = null;
            XInAppBillingPurchase purchasedSubsPro3 = null;
            // Always show Pro subscription options
            subsSupported = true;
            subsItemPro1 = XInAppBilling.GetAvailableItem("subs_pro1_1m");
            subsItemPro2 = XInAppBilling.GetAvailableItem("subs_pro2_1m");
            subsItemPro3 = XInAppBilling.GetAvailableItem("subs_pro3_1m");
            purchasedSubsPro1 = XInAppBilling.GetPurchasedItem("subs_pro1_1m");
            purchasedSubsPro2 = XInAppBilling.GetPurchasedItem("subs_pro2_1m");
            purchasedSubsPro3 = XInAppBilling.GetPurchasedItem("subs_pro3_1m");

            // Old billing data is cleared first because SetBillingData records each purchase and
            // asserts only one is owned.
            _upgradeSubsPro.ClearBillingData();
            _upgradeSubsPro.SetBillingData(subsItemPro3, purchasedSubsPro3, AppSubscriptionLevel.Pro3);
            _upgradeSubsPro.SetBillingData(subsItemPro2, purchasedSubsPro2, AppSubscriptionLevel.Pro2);
            _upgradeSubsPro.SetBillingData(subsItemPro1, purchasedSubsPro1, AppSubscriptionLevel.Pro1);
            _pageLayout.Add(_upgradeSubsPro);

            // The highest owned plan is the one passed as the old product when changing plans; for
            // example, owning Pro2 and the yearly plan gives Pro2.
            _currentSubs = purchasedSubsPro3 ?? purchasedSubsPro2 ?? purchasedSubsPro1 ?? purchasedNoAdsSubs;

            if (_pageLayout.ChildViewCount == 0) {
                if (!XPlatform.IsNetworkAvailable()) {
                    ShowErrorRetryInternet("No internet connection");
                } else {
                    ShowUpgradesNotAvailable();
                }
                return;
            }

            // The manage button shows only once Pro options are listed, which is always true by
            // this point.
            if (_btnManageSubscriptions != null)
                _btnManageSubscriptions.Visible = subsSupported;
        }

        void AddProBetaReward(XInAppBillingItem billingItemProBetaReward, XInAppBillingPurchase purchaseItemProBetaReward) {
            _upgradeProBetaReward.SetBillingData(billingItemProBetaReward, purchaseItemProBetaReward, AppSubscriptionLevel.Pro3);
            _pageLayout.Add(_upgradeProBetaReward);
        }

        void AddUpgrade1(XInAppBillingItem billingItemUpgrade1, XInAppBillingPurchase purchaseItemUpgrade1) {
            if (!XLog.AssertNotNull(billingItemUpgrade1, "billingItemUpgrade1")) {
                return;
            }
            // The store's test product is renamed so the test item reads as No Ads.
            if (billingItemUpgrade1.ProductId == "android.test.purchased") {
                billingItemUpgrade1.Title = "No Ads";       // fixup title
            }
            billingItemUpgrade1.Icon = AppConfig.NoAdsIcon;
            _upgrade1.SetBillingData(billingItemUpgrade1, purchaseItemUpgrade1, AppSubscriptionLevel.NoAds);
            _pageLayout.Add(_upgrade1);
        }

        void AddSubsItem(UpgradeItemBaseView upgradeItemView, XInAppBillingItem billingItemSubsNoAds, XInAppBillingPurchase purchaseItemSubsNoAds, AppSubscriptionLevel subsLevel) {
            if (!XLog.AssertNotNull(billingItemSubsNoAds, "billingItemSubsNoAds")) {
                return;
            }
            upgradeItemView.SetBillingData(billingItemSubsNoAds, purchaseItemSubsNoAds, subsLevel);
            _pageLayout.Add(upgradeItemView);
        }

        /// <summary>
        /// A click on the item body of an owned item shows order details; button clicks and unowned
        /// items are left for OnUIEvent.
        /// </summary>
        void UpgradeItem_Click(object sender, XViewUIEventArgs e) {
            var billingItem = e.View.GetProperty("BillingItem") as XInAppBillingItem;
            var purchaseItem = e.View.GetProperty("PurchaseItem") as XInAppBillingPurchase;
            var purchaseButton = e.OriginatingView as XCustomButton;
            if (billingItem == null || purchaseItem == null || purchaseButton != null) {
                e.Handled = false;      // purchase button click will be handled by OnUIEvent
                return;
            }
            ShowOrderInfo(billingItem, purchaseItem);
        }

        void ShowOrderInfo(XInAppBillingItem billingItem, XInAppBillingPurchase purchaseItem) {
            var text = "";
            text += "Order Id:\n  " + purchaseItem.OrderId;
            text += "\nStatus:  " + (purchaseItem.IsPending ? "Pending" : "Purchased");
            // A purchase time of DateTime.MinValue means no time is known, so date and time lines
            // are left out.
            if (purchaseItem.PurchaseTimeUtc != DateTime.MinValue) {
                var localTime = purchaseItem.PurchaseTimeUtc.ToLocalTime();
                text += "\nPurchase Date:  " + localTime.ToShortDateString();
                text += "\nPurchase Time:  " + localTime.ToLongTimeString();
            }
            new XMessageBox {
                Caption = "Order Info: " + billingItem.Title,
                Text = text,
                Buttons = XMessageBoxButtons.OK
            }.Show();
        }

        protected override void OnUIEvent(XViewUIEventArgs e) {
            if (e.EventType == XViewUIEventType.Click) {
                var purchaseButton = e.OriginatingView as XCustomButton;
                if (purchaseButton != null) {
                    // The manage button is told apart by its exact text, so changing that label
                    // breaks this branch.
                    if (purchaseButton.Text == "Manage\nSubscription") {
                        ShowPlayStoreManageSubscriptions();
                        e.Handled = true;
                        return;
                    }

                    var productId = purchaseButton.StringProperty("ProductId", null);
                    if (purchaseButton != null && productId != null) {
                        // The current subscription, if any, is passed so the store treats the
                        // purchase as a plan change.
                        XInAppBilling.BeginPurchaseAsync(productId, _currentSubs?.ProductId);
                        e.Handled = true;
                        return;
                    }
                }
            }

            base.OnUIEvent(e);
        }
    }
}
