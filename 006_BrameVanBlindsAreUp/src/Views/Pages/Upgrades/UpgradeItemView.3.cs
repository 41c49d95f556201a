using XLib;
using XLib.Views;
using XLib.Drawing;
using XLib.Extras.InAppBilling;
using System.Runtime.CompilerServices;

namespace BrameVan.BlindsAreUp.Views.Pages.Upgrades
{
    /// <summary>
    /// One row of the upgrades page for a single subscription level; the layout depends on whether
    /// the level is Pro and whether pro features are enabled, and the contents are refreshed from
    /// billing data.
    /// </summary>
    public class UpgradeItemView : UpgradeItemBaseView
    {
        protected bool IsProSubscription => _subscriptionLevel >= AppSubscriptionLevel.Pro1;

        /// <summary>
        /// The level is fixed for the life of the view and decides the layout, so it must be set
        /// before CreateParts runs.
        /// </summary>
        public UpgradeItemView(AppSubscriptionLevel subscriptionLevel)
        {
            _subscriptionLevel = subscriptionLevel;

            if (!IsProSubscription)
            {
                BackColor = Theme.UpgradeItemBackColor;
            }
            else
            {
                BackColor = Theme.ProUpgradeItemBackColor;
                MarginsAll = 0;
                Borders = new XThickness(0, 1, 0, 0);
                BorderColor = Theme.LightBorderColor;
                Padding = new XThickness(0, 6, 0, 0);
            }

            // Parts must exist before OnBillingDataChanged, which writes to every text view and
            // the button.
            CreateParts();
            // No billing item is set yet, so this hides all parts until SetBillingData supplies
            // one.
            OnBillingDataChanged();
        }

        // ----------------------------------------------------------------------
        //      ClearBillingData
        // ----------------------------------------------------------------------
        public override void ClearBillingData()
        {
        }

        // ----------------------------------------------------------------------
        //      SetBillingData
        // ----------------------------------------------------------------------
        public override void SetBillingData(XInAppBillingItem billingItem,
            XInAppBillingPurchase purchase,
            AppSubscriptionLevel subscriptionLevel)
        {
            // The fields must be assigned before OnBillingDataChanged, which reads both; the
            // subscriptionLevel argument is not used here, since the level given to the
            // constructor is kept.
            _billingItem = billingItem;
            _purchase = purchase;

            SetProperty("BillingItem", billingItem);
            SetProperty("PurchaseItem", purchase);
            // billingItem is dereferenced here, so a null item throws even though
            // OnBillingDataChanged handles a null item.
            _btnBuy.SetProperty("ProductId", billingItem.ProductId);

            OnBillingDataChanged();
        }

        /// <summary>
        /// Builds the child views and places them in one of three grid layouts: no pro features,
        /// pro features with a non-Pro level, or a Pro level.
        /// </summary>
        protected virtual void CreateParts()
        {
            XView imageView;
            if (!IsProSubscription)
            {
                // The icon is scaled to the font, for example a 20 pixel font gives a 30 by 30
                // icon.
                int iconSize = (int)(base.FontSizePixels * 1.5);
                var imageSize = new System.Drawing.Size(iconSize, iconSize);
                imageView = new XBitmapView(App.NoAdsIcon, imageSize);
                imageView.Margins = new XThickness(6, 0, 6, 6);
            }
            else
            {
                imageView = CreateProBadge(Font.Size * 1.5f);
            }

            _txtTitle = CreateTitleTextView();
            _txtBestFor = CreateBestForTextView();
            _txtDescription = CreateDescriptionTextView();

            _txtPrice = new XTextView
            {
                Font = { Size = _fontSizeSmaller },
                Margins = new XThickness(0, 0, 6, 0),
                TextAlign = XContentAlignment.MiddleRight,
                WordWrap = false,
            };

            _btnBuy = new XCustomButton("Buy")
            {
                Font = { Size = _fontSizeSmaller },
                BoldFont = true,
                Margins = new XThickness(6, 3, 6, 6),
                Padding = new XThickness(10, 3, 10, 6),
            };

            _txtPurchaseStatus = new XTextView
            {
                Font = { Size = _fontSizeSmaller },
                BoldFont = true,
                TextAlign = XContentAlignment.MiddleCenter,
                Margins = new XThickness(6, 0, 6, 6),
                Padding = new XThickness(6, 0),
                BordersAll = 1,
                BorderColor = Theme.LightBorderColor,
            };

            XTableLayoutView tblSubscriptionButtons;
            // Without pro features, price, status and button share one row beside the icon and
            // title, and the description goes below.
            if (!App.EnableProFeatures)
            {
                tblSubscriptionButtons = new XTableLayoutView();
                tblSubscriptionButtons.SetCellView(0, 0, _txtPrice);
                tblSubscriptionButtons.SetCellView(1, 0, _txtPurchaseStatus);
                tblSubscriptionButtons.SetCellView(2, 0, _btnBuy);

                var leftSide = new XTableLayoutView();
                leftSide.SetCellView(0, 0, imageView);
                leftSide.SetCellView(0, 1, _txtTitle);
                leftSide.SetCellView(0, 2, tblSubscriptionButtons);
                // Negative widths appear to be relative weights, here 1:2:1 across icon, title and
                // buttons.
                leftSide.SetColumnWidths(-1, -2, -1);

                SetCellView(0, 0, leftSide);
                SetCellView(1, 0, _txtDescription);
                return;
            }
            else
            {
                tblSubscriptionButtons = new XTableLayoutView();
                tblSubscriptionButtons.SetCellView(0, 0, _txtPurchaseStatus, XContentAlignment.BottomRight);
                tblSubscriptionButtons.SetCellView(1, 0, _btnBuy, XContentAlignment.TopRight);

                // A non-Pro level gets the icon, a "best for" line, and a description spanning
                // both columns.
                if (!IsProSubscription)
                {
                    var leftSide = new XTableLayoutView();
                    leftSide.SetCellView(0, 0, imageView);
                    leftSide.SetCellView(0, 1, _txtTitle);
                    leftSide.SetColumnWidths(-1, -2);

                    SetCellView(0, 0, leftSide);
                    SetCellView(0, 1, _txtPrice);

                    SetCellView(1, 0, _txtBestFor);
                    SetCellView(1, 1, tblSubscriptionButtons);

                    SetCellView(2, 0, _txtDescription);
                    SetColSpan(_txtDescription, 2);
                }
                else
                {
                    // A Pro level has no icon row; the title sits at the bottom of its cell and
                    // the description is pulled up under it.
                    _txtTitle.TextAlign = XContentAlignment.BottomLeft;
                    _txtTitle.Margins = _txtTitle.Margins.WithBottomSetTo(0);
                    _txtDescription.Margins = _txtDescription.Margins.WithTopSetTo(3);
                    tblSubscriptionButtons.Margins = tblSubscriptionButtons.Margins.WithBottomSetTo(6);

                    SetCellView(0, 0, _txtTitle);
                    SetCellView(0, 1, _txtPrice);
                    SetCellView(1, 0, _txtDescription);
                    SetCellView(1, 1, tblSubscriptionButtons);
                }

                SetColumnWidths(-2, -1);
            }
        }

        // ----------------------------------------------------------------------
        //      OnBillingDataChanged
        // ----------------------------------------------------------------------
        private void OnBillingDataChanged()
        {
            // Layout is suspended so the many visibility and text changes below cause only one
            // relayout at ResumeLayout.
            SuspendLayout();

            // With no billing item, every part is hidden and holds placeholder text.
            if (_billingItem == null)
            {
                bool visible = false;
                _txtTitle.Text = "[Title]";
                _txtTitle.Visible = visible;
                _txtDescription.Text = "[Description]";
                _txtDescription.Visible = visible;
                _txtPrice.Text = "[Price]";
                _txtPrice.Visible = visible;
                _btnBuy.Visible = visible;
                _txtPurchaseStatus.Text = "[Status]";
                _txtPurchaseStatus.Visible = visible;
            }
            else
            {
                string productId = _billingItem.ProductId;

                string title, bestFor, description;
                // Both product ids map to the NoAds level; any id not listed is logged and falls
                // back to the store's own title and description.
                if (productId == App.PRODUCTID_UPGRADE1 || productId == "subs_noads_1y")
                {
                    GetTitleDescription(AppSubscriptionLevel.NoAds, out title, out bestFor, out description);
                }
                else if (productId == "subs_pro1_1m")
                {
                    GetTitleDescription(AppSubscriptionLevel.Pro1, out title, out bestFor, out description);
                }
                else if (productId == "subs_pro2_1m")
                {
                    GetTitleDescription(AppSubscriptionLevel.Pro2, out title, out bestFor, out description);
                }
                else if (productId == "subs_pro3_1m")
                {
                    GetTitleDescription(AppSubscriptionLevel.Pro3, out title, out bestFor, out description);
                }
                else
                {
                    XLog.InternalError("OnBillingDataChanged: Unknown Billing Item '" + _billingItem.Title + "'");
                    title = _billingItem.Title;
                    bestFor = "";
                    description = _billingItem.Description;
                }

                _txtTitle.Text = title;
                _txtBestFor.Text = bestFor;
                _txtDescription.Text = description;

                _txtTitle.Visible = true;
                _txtDescription.Visible = true;

                // Price, button and status start hidden, and only the branches below turn them
                // back on.
                _txtPrice.Visible = false;
                _btnBuy.Visible = false;
                _txtPurchaseStatus.Visible = false;

                // While the store is still checking items, only an updating message is shown, with
                // no price or button.
                if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Checking)
                {
                    ShowPurchaseStatus("Updating...", base.ForeColor);
                }
                else
                {
                    // A one-off in-app item shows its price only until it is bought; a
                    // subscription always shows its price.
                    if (_billingItem.IsSubscription || (_billingItem.IsInApp && _purchase == null))
                    {
                        ShowPrice();
                    }

                    // Status checks run in order: pending, then unverified, then in-app purchased,
                    // then whether the subscription renews.
                    if (_purchase == null)
                    {
                        ShowBuyButton();
                    }
                    else if (_purchase.IsPending)
                    {
                        ShowPurchaseStatus("Purchase\nPending", base.ForeColor);
                    }
                    else if (!_purchase.IsVerified)
                    {
                        ShowPurchaseStatus("Purchase\nFailed\nVerification", PurchaseStatusColorBad);
                    }
                    else if (_billingItem.IsInApp)
                    {
                        ShowPurchaseStatus("Purchased\nThank You!", PurchaseStatusColorGood);
                    }
                    else if (!_purchase.IsAutoRenewing)
                    {
                        ShowPurchaseStatus("Subscription Active\nNot set to renew", PurchaseStatusColorBad);
                    }
                    else
                    {
                        ShowPurchaseStatus("Subscription Active\nThank You!", PurchaseStatusColorGood);
                    }
                }
            }

            ResumeLayout();
        }

        // ----------------------------------------------------------------------
        //      ShowPrice
        // ----------------------------------------------------------------------
        private void ShowPrice()
        {
            // For an in-app item the text is left unchanged, so the price text is expected to be
            // set elsewhere.
            if (_billingItem.IsSubscription)
            {
                if (_billingItem.IsSubscription1Year)
                {
                    if (!App.EnableProFeatures)
                    {
                        _txtPrice.Text = _billingItem.Price + " / year";
                    }
                    else
                    {
                        _txtPrice.Text = "Annual Subscription\n" + _billingItem.Price + " / year";
                    }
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
                    // An unknown period still shows the bare price so the row is not left empty.
                    _txtPrice.Text = _billingItem.Price;
                    XLog.InternalError("Unrecognised subscription period: '" + _billingItem.SubscriptionPeriod + "'");
                }
            }

            _txtPrice.Visible = true;
        }

        // ----------------------------------------------------------------------
        //      ShowBuyButton
        // ----------------------------------------------------------------------
        private void ShowBuyButton()
        {
            if (_purchase != null)
            {
                XLog.InternalError("Shouldn't show Buy button for active subscription level.");
                _btnBuy.Visible = false;
                return;
            }

            if (_billingItem.IsInApp)
            {
                XLog.InternalError("Should no longer show the In-App Item Buy button!");
                _btnBuy.Text = "Buy";
                _btnBuy.Visible = true;
                return;
            }

            // Comparing the enum values as integers assumes higher levels have larger values; an
            // equal level means this is the current plan.
            int currLevel = (int)App.SubscriptionLevel.Value;
            int buyLevel = (int)_subscriptionLevel;
            if (buyLevel > currLevel)
            {
                _btnBuy.Text = "Upgrade";
                _btnBuy.ButtonColor = ButtonColorUpgrade;
            }
            else if (buyLevel < currLevel)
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

        // ----------------------------------------------------------------------
        //      ShowPurchaseStatus
        // ----------------------------------------------------------------------
        private void ShowPurchaseStatus(string text, System.Drawing.Color color)
        {
            _txtPurchaseStatus.Text = text;
            _txtPurchaseStatus.ForeColor = color;
            _txtPurchaseStatus.Visible = true;
        }
    }
}
