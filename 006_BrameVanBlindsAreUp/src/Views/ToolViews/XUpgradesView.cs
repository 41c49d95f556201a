/*
 * Shows the in-app purchase upgrades and their state. The view listens to the static
 * XInAppBilling.BillingEvent and rebuilds its content on each event through UpdateViewState.
 * UpdateViewState picks among a caption, an error with an optional Retry button, a not-available
 * message or the item list, based on the billing statuses. Each item becomes a bordered card.
 * Unbought items carry a Buy button tagged with their ProductId, and OnUIEvent turns a click on it
 * into a purchase request. Cards for bought items, or items with an order id, open an order-info
 * box when tapped.
 */
using System;
using System.Drawing;
using Android.Content;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.ControlViews;
using XLib;
using XLib.Drawing;
using XLib.Extras.InAppBilling;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.ToolViews
{
    public partial class XUpgradesView : XControlBaseView
    {
        public XUpgradesView(XControlsViewModel controlsViewModel) : 
            base("UpgradesView", controlsViewModel)
        {
            // The handler delegate is kept in a field, and the same field is used to subscribe
            // here and to unsubscribe in Instance_DeviceDestroy.
            _XInAppBilling_BillingEvent = XInAppBilling_BillingEvent;
            _mainView = new XLinearLayoutView();
            _mainView.WidthFillParent = true;
            _mainView.VerticalScrolling = true;
            _margin = (int)(FontSize / 2.0f);
            _margins = new XThickness(_margin, _margin, _margin, 0);
            _mainView.Padding = new XThickness(0, _margin, 0, 0);
            
            ContentView = _mainView;
            // The event is static, so the subscription holds a reference to this view until it is
            // removed on DeviceDestroy.
            XInAppBilling.BillingEvent += _XInAppBilling_BillingEvent;
            // Called once here so the view shows something before the first billing event arrives.
            UpdateViewState();
            
            XPlatform.DeviceDestroy += Instance_DeviceDestroy;
        }

        private void XInAppBilling_BillingEvent(object sender, XInAppBillingEventArgs e)
        {
            UpdateViewState(); 
        }

        private void Instance_DeviceDestroy()
        {
            XInAppBilling.BillingEvent -= _XInAppBilling_BillingEvent;
        }

        /// <summary>
        /// The checks run in a fixed order. Loaded items win over every status, so a later failure
        /// still shows a known inventory. A missing native billing object comes next, then the
        /// overall billing status, then the item-retrieval status. Any exception is only logged,
        /// and the finally block always resumes layout.
        /// </summary>
        private void UpdateViewState()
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
                else if (XInAppBilling.IabStatus == XInAppBillingStatus.Initialising)
                {
                    ShowCaption("Initialising...");
                }
                else if (XInAppBilling.IabStatus == XInAppBillingStatus.Failed)
                {
                    ShowErrorRetryInternet("There was a problem retrieving upgrades for this device.");
                }
                else if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Initialising)
                {
                    ShowCaption("Retrieving upgrades...");
                }
                else if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Failed)
                {
                    ShowErrorRetryInternet("There was a problem retrieving upgrades for this device.");
                }
                else if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Completed)
                {
                    ShowInventory();
                }
                else
                {
                    XLog.Error("Invalid upgrade view state."); 
                    ShowUpgradesNotAvailable(); 
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
            }
            finally
            {
                ResumeLayout();
            }
        }

        private void ShowCaption(string text)
        {
            _mainView.Clear();
            _mainView.Add(CaptionTextView(text));
        }

        /// <summary>
        /// With no network, the user sees "No internet connection" and a Retry button. With a
        /// network, the given message appears and no retry is offered. ShowCaption clears the panel
        /// first, so the button must be added after it.
        /// </summary>
        private void ShowErrorRetryInternet(string errorMessage)
        {
            if (!XPlatform.IsNetworkAvailable())
            {
                ShowCaption("No internet connection");
                _mainView.Add(RetryButton());
            }
            else
            {
                ShowCaption("Sorry!\n" + errorMessage);
            }
        }

        private void ShowUpgradesNotAvailable()
        {
            _mainView.Clear();
            _mainView.Add(CaptionTextView("Sorry!\nUpgrades are not available on this device."));
        }

        /// <summary>
        /// One caption view is created and reused. Each call only replaces its text, so the panel
        /// never holds two captions.
        /// </summary>
        private XTextView CaptionTextView(string text)
        {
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
        
        /// <summary>
        /// The retry panel is built once, so its Click handler is attached only once however often
        /// the error is shown.
        /// </summary>
        private XView RetryButton() 
        {
            if (_retryView == null)
            {
                var btn = new XCustomButton("Retry");
                btn.Click += _btnRetry_Click;

                _retryView = new XTableLayoutView();
                _retryView.WidthFillParent = true;
                _retryView.Add(btn);
                _retryView.SetCellAlignment(btn, XTableCellAlignment.IgnoreWidth);
            }

            return _retryView;
        }

        /// <summary>
        /// Only starts a refresh. The screen changes only when a later BillingEvent runs
        /// UpdateViewState.
        /// </summary>
        private void _btnRetry_Click(object sender, XViewUIEventArgs e)
        {
            XInAppBilling.RefreshInventoryAsync();
        }

        /// <summary>
        /// With no items, the no-network case gets the retry screen and every other case gets the
        /// not-available message. If App.CanShowAds is false, the not-available message is also
        /// shown even when items exist.
        /// </summary>
        private void ShowInventory()
        {
            var items = XInAppBilling.AvailableItems;
            if (items == null || items.Count == 0)
            {
                if (!XPlatform.IsNetworkAvailable())
                    ShowErrorRetryInternet("No internet connection");
                else
                    ShowUpgradesNotAvailable();
                return;
            }
            
            if (!App.CanShowAds.Value)
            {
                ShowUpgradesNotAvailable();
                return;
            }

            _mainView.Clear();
            foreach (var item in items)
            {
                var bought = XInAppBilling.IsPurchased(item.ProductId);
                // Only the upgrade-1 product gets the app's icon, and it is retitled "No Ads" only
                // when its id is the Android test product id.
                if (item.ProductId == App.PRODUCTID_UPGRADE1)
                {
                    if (item.ProductId == "android.test.purchased")
                        item.Title = "No Ads";
                    item.Icon = App.NoAdsIcon;
                } 
                {
                    // This block has no condition, so it runs for every item. It cuts the title
                    // before the first '(' found past index 0. For example, "No Ads (App)" has '('
                    // at 7, and Substring(0, 6) gives "No Ads". The items are changed in place.
                    var i = item.Title.IndexOf('(');
                    if (i > 0)
                        item.Title = item.Title.Substring(0, i - 1).TrimEnd();
                }
                var mainLayout = NewUpgradeItem(item, bought);
                _mainView.Add(mainLayout);
            }
        }
        
        private XView NewUpgradeItem(XInAppBillingItem billingItem, bool bought)
        {
            // The icon is square and twice the font size in pixels. For example, a 20 px font
            // gives a 40×40 icon.
            var iconSize = FontSizePixels * 2; 
            var icon = new XBitmapView(billingItem.Icon, new Size(iconSize, iconSize));
            icon.MarginsAll = _margin;
            
            var titleView = new XTextView(billingItem.Title);
            titleView.Font.Size = Font.Size * 1.2f;
            titleView.Font.Bold = true;
            titleView.PaddingAll = 0;
            titleView.MarginsAll = _margin;
                
            var description = new XTextView(billingItem.Description);
            description.PaddingAll = 0;
            description.Margins = new XThickness(_margin, 0, _margin, _margin);
            if (billingItem.ProductId.StartsWith("android.test"))
                description.Text = "*** TEST ***\n" + description.Text;
            
            XTextView price = null;
            XView purchasePanel;
            // While items are still being retrieved the card shows "Updating...". An unbought item
            // shows its price and a Buy button, and a bought item shows a thank-you note. Only the
            // unbought case sets price; in the other two it stays null.
            if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Initialising)
            {
                purchasePanel = new XTextView("Updating...");
            }
            else if (!bought)
            {
                price = new XTextView();
                price.Text = billingItem.Price;
                var buyButton = new XCustomButton("Buy");
                // The Buy button gets no Click handler. The ProductId stored on it is what
                // OnUIEvent looks for to start the purchase.
                buyButton["ProductId"] = billingItem.ProductId;
                purchasePanel = buyButton;
            }
            else
            {
                purchasePanel = new XTextView("Purchased.\nThank You!");
            }

            purchasePanel.MarginsAll = _margin;

            var titlePanel = new XTableLayoutView();
            titlePanel.DefaultCellAlignment = XTableCellAlignment.IgnoreHeight;
            titlePanel.SetCellView(0, 0, icon);
            titlePanel.SetCellView(0, 1, titleView);
            titlePanel.SetColumnWidth(1, -2); 

            var middle = new XTableLayoutView();
            middle.DefaultCellAlignment = XTableCellAlignment.HeightFillParent;
            middle.SetCellView(0, 0, titlePanel);
            middle.SetCellView(1, 0, description);
            middle.Margins = new XThickness(_margin, 0, _margin, 0); 
            
            var mainLayout = new XTableLayoutView();
            mainLayout.WidthFillParent = true;
            mainLayout.DefaultCellAlignment = XTableCellAlignment.IgnoreHeight;
            mainLayout.Margins = _margins;
            mainLayout.BordersAll = 1;
            mainLayout.BorderColor = Theme.MainBorderColor;
            mainLayout.BackColor = Theme.UpgradeItemBackColor;

            // Only bought items, or items that already have an order id, get the card tap and the
            // item stored for MainLayout_Click.
            if (bought || !string.IsNullOrEmpty(billingItem.OrderId))
            {
                mainLayout["BillingItem"] = billingItem;
                mainLayout.Click += MainLayout_Click;
            }
            
            mainLayout.SetCellView(0, 0, middle);
            mainLayout.SetColumnWidth(0, - 2); 
            mainLayout.SetCellView(0, 1, price);
            mainLayout.SetCellView(0, 2, purchasePanel);
            return mainLayout;
        }

        /// <summary>
        /// Clicks that start on a button are ignored here, so pressing Buy on a card does not also
        /// open the order box. The date and time lines are added only when PurchaseTime is not
        /// DateTime.MinValue, and a null OrderId shows as "(missing)".
        /// </summary>
        private void MainLayout_Click(object sender, XViewUIEventArgs e)
        {
            var item = e.View.GetProperty("BillingItem");
            if (!(item is XInAppBillingItem) || e.OriginatingView is XCustomButton)
                return; 

            var billingItem = item as XInAppBillingItem;
            var message = "";
            message += $"Order Id:  {billingItem.OrderId ?? "(missing)"}"; 
            if (billingItem.PurchaseTime != DateTime.MinValue)
                message += $"\n\nDate:  {billingItem.PurchaseTime.ToLongDateString()}\nTime:  {billingItem.PurchaseTime.ToLongTimeString()}";  
            
            var box = new XMessageBox();
            box.Caption = $"Order Info: {billingItem.Title}";
            box.Text = message;
            box.Buttons = XMessageBoxButtons.Ok;
            box.Show();
        }

        /// <summary>
        /// Only custom-button clicks carrying a ProductId start a purchase and are marked handled.
        /// Every other event, including the Retry button's, goes to the base class.
        /// </summary>
        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            if (e.EventType == XViewUIEventType.Click && e.OriginatingView is XCustomButton)
            {
                if ((e.OriginatingView as XCustomButton).HasProperty("ProductId"))
                {
                    var productId = (e.OriginatingView as XCustomButton).StringProperty("ProductId", "");
                    XInAppBilling.BeginPurchaseAsync(productId); 
                    e.Handled = true;
                    return; 
                }
            }
            
            base.OnUIEvent(e); 
        }
    }
}
