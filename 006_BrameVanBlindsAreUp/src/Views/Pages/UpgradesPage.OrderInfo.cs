/*
 * Shows a purchase's order details in a message box and unhooks the page's billing event handler
 * when the device is destroyed.
 */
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
        /// Unsubscribing from the type-level billing event stops it from calling back into this
        /// page.
        /// </summary>
        void Instance_DeviceDestroy() {
            XInAppBilling.BillingEvent -= _XInAppBilling_BillingEvent;
        }

        void ShowOrderInfo(XInAppBillingItem billingItem, XInAppBillingPurchase purchaseItem) {
            var text = "";
            text += "Order Id:\n  " + purchaseItem.OrderId;
            text += "\nStatus:  " + (purchaseItem.IsPending ? "Pending" : "Purchased");
            // DateTime.MinValue means no purchase time, so the date and time lines are left out.
            // Otherwise the UTC time is shown in local time.
            if (purchaseItem.PurchaseTimeUtc != DateTime.MinValue) {
                var localTime = purchaseItem.PurchaseTimeUtc.ToLocalTime();
                text += "\nPurchase Date:  " + localTime.ToShortDateString();
                text += "\nPurchase Time:  " + localTime.ToLongTimeString();
            }
            new XMessageBox {
                Caption = "Order Info: " + billingItem.Title,
                Text = text,
                Buttons = XMessageBoxButtons.Ok
            }.Show();
        }
    }
}
