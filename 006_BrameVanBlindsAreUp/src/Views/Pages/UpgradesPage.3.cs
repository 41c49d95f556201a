/*
 * Builds the upgrades page, which rebuilds its content from the in-app billing state on first
 * appearance and on every billing event. UpdateViewState picks one of several displays: a caption,
 * an error with a retry button, a not-available notice, or the inventory. ShowInventory adds the
 * item views that fit the current purchases and remembers the current subscription. OnUIEvent
 * later passes that subscription to BeginPurchaseAsync when a buy button inside an item is tapped.
 * The item views are created once and reused, and each rebuild clears the layout and adds them
 * again.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Graphics;
using XLib.Text;
using XLib.Views;
using XLib.Extras.InAppBilling;
using BrameVan.BlindsAreUp.Views.Pages.Upgrades;

namespace BrameVan.BlindsAreUp.Views.Pages
{
    public partial class UpgradesPage : XPageBaseView
	{
		public UpgradesPage(XPagesViewModel controlsViewModel)
			: base("UpgradesView", controlsViewModel)
		{
			// If a handler is already stored in the field, it is detached first, so the billing
			// event never holds this handler twice.
			if (_XInAppBilling_BillingEvent != null)
			{
				XInAppBilling.BillingEvent -= _XInAppBilling_BillingEvent;
			}
			_XInAppBilling_BillingEvent = new EventHandler<XInAppBillingEventArgs>(XInAppBilling_BillingEvent);
			_pageLayout = new XLinearLayoutView("XUpgradesView-_mainView");
			_pageLayout.WidthFillParent = true;
			_pageLayout.VerticalScrolling = true;
			_pageLayout.Padding = new XThickness(0, 6, 0, 0);
			// The loading message stays until the first UpdateViewState replaces it.
			AddLoadingMessage(_pageLayout);
			InitUpgradeItems();
			Title = (App.EnableProFeatures ? "Upgrades" : "Upgrade");
			ContentView = (XView)_pageLayout;
			XInAppBilling.BillingEvent += _XInAppBilling_BillingEvent;
			XPlatform.DeviceDestroy += Instance_DeviceDestroy;
		}

		protected override void InitButtonBarButtons()
		{
			if (XPlatform.IsAndroid || XLog.IsDebug)
			{
				ButtonBar.AddEmptySpace();
				_btnManageSubscriptions = ButtonBar.AddImageButton("Manage Subscriptions", "ic_android_black_36dp.png", null);
				_btnManageSubscriptions.ImagePadding = new XThickness(0, 8, 6, 8);
				_btnManageSubscriptions.Click += delegate
				{
					ShowPlayStoreManageSubscriptions();
				};
				// The button stays hidden until ShowInventory finds a purchased item or pro
				// features are on.
				_btnManageSubscriptions.Visible = false;
			}
			else
			{
				base.InitButtonBarButtons();
			}
		}

		void ShowPlayStoreManageSubscriptions()
		{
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
			_upgrade1 = new UpgradeItemView(AppSubscriptionLevel.NoAds);
			_upgradeSubsNoAds = new UpgradeItemView(AppSubscriptionLevel.NoAds);
			_upgrade1.Click += UpgradeItem_Click;
			_upgradeSubsNoAds.Click += UpgradeItem_Click;
			_upgradeSubsPro = new UpgradeItemProView();
			_upgradeSubsPro.RequestShowOrderInfo += delegate (XInAppBillingItem i, XInAppBillingPurchase p)
			{
				ShowOrderInfo(i, p);
			};
		}

		protected override void OnFirstAppearanceBackgroundThread()
		{
			// Layout changes must run on the UI thread, so this background callback blocks until
			// the update has finished there.
			XObject.RunOnUIThreadAndWait(delegate
			{
				UpdateViewState();
			});
		}

		void XInAppBilling_BillingEvent(object sender, XInAppBillingEventArgs e)
		{
			try
			{
				// Billing events may arrive at any time, so failures are logged and not thrown
				// back to the billing code.
				UpdateViewState();
			}
			catch (Exception exc)
			{
				XLog.Error(exc);
			}
		}

		void Instance_DeviceDestroy()
		{
			XInAppBilling.BillingEvent -= _XInAppBilling_BillingEvent;
		}

		/// <summary>
		/// The checks run in priority order. Items that are already loaded win over any status, and
		/// the billing service status is checked before the item-list status. For example, with no
		/// items, a native billing object and IabStatus set to Initializing, the page shows
		/// "Initialising..." even if the item status is Error. Layout is suspended so that clearing
		/// and re-adding views is applied once, in the finally block.
		/// </summary>
		void UpdateViewState()
		{
			SuspendLayout();
			try
			{
				if (XInAppBilling.AvailableItems.Count > 0)
				{
					ShowInventory();
				}
				else if (XInAppBilling.NativeInAppBilling == null)
				{
					ShowUpgradesNotAvailable();
				}
				else if (XInAppBilling.IabStatus == XInAppBillingStatus.Initializing)
				{
					ShowCaption("Initialising...");
				}
				else if (XInAppBilling.IabStatus == XInAppBillingStatus.Error)
				{
					ShowErrorRetryInternet("There was a problem retrieving upgrades for this device.");
				}
				else if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Initializing)
				{
					ShowCaption("Retrieving upgrades...");
				}
				else if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Error)
				{
					ShowErrorRetryInternet("There was a problem retrieving upgrades for this device.");
				}
				else if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Available)
				{
					ShowInventory();
				}
				else
				{
					XLog.Error("Invalid upgrade view state.");
					ShowUpgradesNotAvailable();
				}
			}
			catch (Exception exc)
			{
				XLog.Error(exc);
			}
			finally
			{
				ResumeLayout();
			}
		}

		void ShowCaption(string text)
		{
			_pageLayout.Clear();
			_pageLayout.Add(CaptionTextView(text));
			if (_btnManageSubscriptions != null)
			{
				_btnManageSubscriptions.Visible = false;
			}
		}

		void ShowErrorRetryInternet(string errorMessage)
		{
			// ShowCaption clears the layout first, so the retry button is always added below the
			// fresh caption.
			if (!XPlatform.IsNetworkAvailable())
			{
				ShowCaption("No internet connection");
			}
			else
			{
				ShowCaption("Sorry!\n" + errorMessage);
			}
			_pageLayout.Add(RetryButton());
		}

		void ShowUpgradesNotAvailable()
		{
			_pageLayout.Clear();
			_pageLayout.Add(CaptionTextView("Upgrades not available."));
			_pageLayout.Add(RetryButton());
			if (_btnManageSubscriptions != null)
			{
				_btnManageSubscriptions.Visible = false;
			}
		}

		XTextView CaptionTextView(string text)
		{
			// The caption view is created once and reused. Each call only changes its text.
			if (_txtCaption == null)
			{
				_txtCaption = new XTextView();
				_txtCaption.Font.Bold = true;
				_txtCaption.WidthFillParent = true;
				_txtCaption.TextAlign = XContentAlignment.MiddleCenter;
			}
			_txtCaption.Text = text;
			return _txtCaption;
		}

        XView RetryButton()
		{
			if (_retryView == null)
			{
                // Retry asks the billing code to refresh the inventory, and the billing event that
                // follows rebuilds the page.
                XCustomButton btnRetry = new XCustomButton("Retry", XInAppBilling.RefreshInventoryAsync);
                _retryView = new XTableLayoutView();
                _retryView.WidthFillParent = true;
                _retryView.Add(btnRetry);
                _retryView.SetCellAlignment(btnRetry, XContentAlignment.MiddleCenter);
			}
			return _retryView;
        }

        void ShowInventory()
		{
			var billingItems = XInAppBilling.AvailableItems;
			// An empty list shows a no-connection error with retry when offline, and otherwise the
			// not-available notice.
			if (billingItems == null || billingItems.Count == 0)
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
			// When ads are not shown, no upgrade is offered and the page shows the not-available
			// notice.
			if (!App.CanShowAds.Value)
			{
				ShowUpgradesNotAvailable();
				return;
			}
			_pageLayout.Clear();
			bool havePurchasedItem = false;

			XInAppBillingPurchase purchaseInAppNoAds = XInAppBilling.GetPurchasedItem(App.PRODUCTID_UPGRADE1);
			XInAppBillingPurchase purchaseSubsNoAds = XInAppBilling.GetPurchasedItem("subs_noads_1y");
			XInAppBillingPurchase purchaseSubsPro1 = null;
			XInAppBillingPurchase purchaseSubsPro2 = null;
			XInAppBillingPurchase purchaseSubsPro3 = null;
			// If the one-off no-ads purchase exists, only that item is shown. Otherwise the no-ads
			// subscription item is shown, and an active no-ads subscription counts as a purchase.
			if (purchaseInAppNoAds != null)
			{
				var billingItemInAppNoAds = XInAppBilling.GetAvailableItem(App.PRODUCTID_UPGRADE1);
				if (billingItemInAppNoAds != null)
				{
					AddUpgrade1(billingItemInAppNoAds, purchaseInAppNoAds);
				}
			}
			else
			{
				var purchaseSubsNoAdsBillingItem = XInAppBilling.GetAvailableItem("subs_noads_1y");
				if (purchaseSubsNoAdsBillingItem != null)
				{
					AddSubsItem(_upgradeSubsNoAds, purchaseSubsNoAdsBillingItem, purchaseSubsNoAds, AppSubscriptionLevel.NoAds);
				}
				if (purchaseSubsNoAds != null)
				{
					havePurchasedItem = true;
				}
			}
			if (App.EnableProFeatures)
			{
				// With pro features on, the manage button is always shown.
				havePurchasedItem = true;
				var billingItemPro1 = XInAppBilling.GetAvailableItem("subs_pro1_1m");
				var billingItemPro2 = XInAppBilling.GetAvailableItem("subs_pro2_1m");
				var billingItemPro3 = XInAppBilling.GetAvailableItem("subs_pro3_1m");
				purchaseSubsPro1 = XInAppBilling.GetPurchasedItem("subs_pro1_1m");
				purchaseSubsPro2 = XInAppBilling.GetPurchasedItem("subs_pro2_1m");
				purchaseSubsPro3 = XInAppBilling.GetPurchasedItem("subs_pro3_1m");
				_upgradeSubsPro.ClearBillingData();
				_upgradeSubsPro.HasBoughtUpgrade1 = (purchaseInAppNoAds != null);
				// The three pro levels go into the single pro view, from Pro3 down to Pro1.
				_upgradeSubsPro.SetBillingData(billingItemPro3, purchaseSubsPro3, AppSubscriptionLevel.Pro3);
				_upgradeSubsPro.SetBillingData(billingItemPro2, purchaseSubsPro2, AppSubscriptionLevel.Pro2);
				_upgradeSubsPro.SetBillingData(billingItemPro1, purchaseSubsPro1, AppSubscriptionLevel.Pro1);
				_pageLayout.Add(_upgradeSubsPro);
				// The highest pro subscription held wins, then the no-ads subscription. If none is
				// held, it stays null. This value becomes the old product in OnUIEvent's purchase
				// call.
				_currentSubs = purchaseSubsPro3 ?? purchaseSubsPro2 ?? purchaseSubsPro1 ?? purchaseSubsNoAds;
			}
			// Nothing was added when no matching billing item was available, so the page falls
			// back to the error or not-available display.
			if (_pageLayout.ChildViewCount == 0)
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
			if (_btnManageSubscriptions != null)
			{
				_btnManageSubscriptions.Visible = havePurchasedItem;
			}
		}

		void AddUpgrade1(XInAppBillingItem billingItemUpgrade1, XInAppBillingPurchase purchaseItemUpgrade1)
		{
			if (!XLog.AssertNotNull(billingItemUpgrade1, "billingItemUpgrade1"))
			{
				return;
			}
			// A test product id gets the display title "No Ads".
			if (billingItemUpgrade1.ProductId == "android.test.purchased")
			{
				billingItemUpgrade1.Title = "No Ads";
			}
			billingItemUpgrade1.Icon = App.NoAdsIcon;
			_upgrade1.SetBillingData(billingItemUpgrade1, purchaseItemUpgrade1, AppSubscriptionLevel.NoAds);
			_pageLayout.Add(_upgrade1);
		}

		void AddSubsItem(UpgradeItemBaseView upgradeItemView, XInAppBillingItem billingItemSubsNoAds, XInAppBillingPurchase purchaseItemSubsNoAds, AppSubscriptionLevel subsLevel)
		{
			if (!XLog.AssertNotNull(billingItemSubsNoAds, "billingItemSubsNoAds"))
			{
				return;
			}
			upgradeItemView.SetBillingData(billingItemSubsNoAds, purchaseItemSubsNoAds, subsLevel);
			_pageLayout.Add(upgradeItemView);
		}

		void UpgradeItem_Click(object sender, XViewUIEventArgs e)
		{
			XInAppBillingItem billingItem = e.View.GetProperty("BillingItem") as XInAppBillingItem;
			XInAppBillingPurchase purchaseItem = e.View.GetProperty("PurchaseItem") as XInAppBillingPurchase;
			var v = e.OriginatingView as XCustomButton;
			// Taps on inner buttons, and items without both a billing item and a purchase, are
			// left unhandled so that OnUIEvent or other handlers can act on them.
			if ((billingItem == null) || (purchaseItem == null) || v != null)
			{
				e.Handled = false;
				return;
			}
			ShowOrderInfo(billingItem, purchaseItem);
		}

		void ShowOrderInfo(XInAppBillingItem billingItem, XInAppBillingPurchase purchaseItem)
		{
			string text = "";
			text += "Order Id:\n  " + purchaseItem.OrderId;
			text += "\nStatus:  " + (purchaseItem.IsPending ? "Pending" : "Purchased");
			// DateTime.MinValue means no purchase time is known, so the date and time lines are
			// left out.
			if (purchaseItem.PurchaseTimeUtc != DateTime.MinValue)
			{
				DateTime t = purchaseItem.PurchaseTimeUtc.ToLocalTime();
				text += "\nPurchase Date:  " + t.ToShortDateString();
				text += "\nPurchase Time:  " + t.ToLongTimeString();
			}
			new XMessageBox
			{
				Caption = ("Order Info: " + billingItem.Title),
				Text = text,
				Buttons = XMessageBoxButtons.Ok
			}.Show();
		}

		protected override void OnUIEvent(XViewUIEventArgs e)
		{
			if (e.EventType == XViewUIEventType.Click)
			{
				// Buttons inside the upgrade items raise their clicks here. A button is matched
				// either by its exact "Manage\nSubscription" text or by a ProductId property that
				// starts a purchase.
				var v = e.OriginatingView as XCustomButton;
				if (v != null)
				{
					if (v.Text == "Manage\nSubscription")
					{
						ShowPlayStoreManageSubscriptions();
						e.Handled = true;
						return;
					}
					else
					{
						string productId = v.StringProperty("ProductId");
						if ((v != null) && (productId != null))
						{
							// The current subscription's product id is passed with the new
							// product, or null when none is held.
							XInAppBilling.BeginPurchaseAsync(productId, _currentSubs == null ? null : _currentSubs.ProductId);
							e.Handled = true;
							return;
						}
					}
				}
			}
			// Clicks that are not handled above, and all other event types, go to the base page.
			base.OnUIEvent(e);
		}
	}
}
