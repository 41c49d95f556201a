/*
 * Shows one purchasable upgrade row for a single subscription level, with its title, price, a Buy
 * button or a purchase status. The constructor picks the styling from the level and period, then
 * builds the child views in CreateParts and fills them in OnBillingDataChanged. SetBillingData
 * stores the store item and any existing purchase, then runs the same refresh.
 * OnBillingDataChanged picks the texts from the product id, then ShowPrice, ShowBuyButton and
 * ShowPurchaseStatus decide what is visible from the purchase state and the app's current
 * subscription level.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Views;
using XLib;
using XLib.Drawing;
using XLib.Extras.InAppBilling;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Upgrades
{
	public class UpgradeItemView : UpgradeItemBaseView
	{
		#region Constructors

		public UpgradeItemView(AppSubscriptionLevel subscriptionLevel, string subscriptionPeriod)
		{
			_subscriptionLevel = subscriptionLevel;
			_subscriptionPeriod = subscriptionPeriod;

			// The no-ads row and the Pro3 row with no period keep their default margins, while
			// every other Pro row gets zero margins, a one-pixel top border and top padding.
			if (IsNoAdsItem)
				BackColor = Theme.NoAdsUpgradeItemBackColor;
			else if (IsProBetaReward)
				BackColor = Theme.ProUpgradeItemBackColor;
			else
			{
				BackColor = Theme.ProUpgradeItemBackColor;
				MarginsAll = 0;
				Borders = new XThickness(0, 1, 0, 0);
				BorderColor = Theme.LightBorderColor;
				Padding = new XThickness(0, 6, 0, 0);
			}

			// CreateParts must run first because OnBillingDataChanged writes to the fields it
			// creates. No billing item exists yet at this point, so the refresh hides every part
			// behind placeholder text.
			CreateParts();
			OnBillingDataChanged();
		}
		#endregion

		#region Public
		public override void ClearBillingData()
		{
		}
		public override void SetBillingData(XInAppBillingItem billingItem, XInAppBillingPurchase purchase, AppSubscriptionLevel subscriptionLevel)
		{
			// On a null item the assert logs and returns early, so the row keeps whatever billing
			// data it already had.
			if (!XLog.AssertArgumentNotNull(billingItem, "billingItem"))
				return;

			_billingItem = billingItem;
			_purchase = purchase;
			SetProperty("BillingItem", billingItem);
			SetProperty("PurchaseItem", purchase);
			// The button carries the product id as a property, so anything that reads the button
			// can tell which product it stands for.
			_btnBuy.SetProperty("ProductId", billingItem.ProductId);

			OnBillingDataChanged();
		}
		#endregion

		#region Private
		private bool IsNoAdsItem
		{
			get { return (_subscriptionLevel == AppSubscriptionLevel.NoAds); }
		}
		private bool IsProBetaReward
		{
			// A Pro3 level whose period is null or empty marks the beta reward row, which gets no
			// badge and its own texts.
			get { return (_subscriptionLevel == AppSubscriptionLevel.Pro3 && string.IsNullOrEmpty(_subscriptionPeriod)); }
		}
		#endregion

		#region Protected
		protected virtual void CreateParts()
		{
			XView badgeView;
			if (IsNoAdsItem)
			{
				// The icon is a square at one and a half times the font size, so a 20 px font
				// gives a 30×30 icon.
				int iconSize = (int)(FontSizePixels * 1.5);
				Size size = new Size(iconSize, iconSize);
				badgeView = new XBitmapView(AppConfig.NoAdsIcon, size);
				badgeView.Margins = new XThickness(6, 0, 6, 6);
			}
			else if (IsProBetaReward) // Pro3 Beta Reward
				badgeView = null;
			else // Pro
				badgeView = CreateProBadge(Font.Size * 1.5f);

			_txtTitle = CreateTitleTextView();
			_txtBestFor = CreateBestForTextView();
			_txtDescription = CreateDescriptionTextView();

			// Price
			_txtPrice = new XTextView();
			_txtPrice.Font.Size = _fontSizeSmaller;
			_txtPrice.Margins = new XThickness(0, 0, 6, 0);	// r
			_txtPrice.TextAlign = XContentAlignment.MiddleRight;
			_txtPrice.WordWrap = false;

			// "Buy" button
			_btnBuy = new XCustomButton("Buy");
			_btnBuy.Font.Size = _fontSizeSmaller;
			_btnBuy.BoldFont = true;
			_btnBuy.Margins = new XThickness(6, 3, 6, 6);		// l,t,r,b
			_btnBuy.Padding = new XThickness(10, 3, 10, 6);	// l,t,r,b

			// PurchaseStatus
			_txtPurchaseStatus = new XTextView();
			_txtPurchaseStatus.Font.Size = _fontSizeSmaller;
			_txtPurchaseStatus.BoldFont = true;
			_txtPurchaseStatus.TextAlign = XContentAlignment.MiddleCenter;
			_txtPurchaseStatus.Margins = new XThickness(6,0,6,6); // l,t,r,b
			_txtPurchaseStatus.Padding = new XThickness(6,0);
			_txtPurchaseStatus.BordersAll = 1;
			_txtPurchaseStatus.BorderColor = Theme.LightBorderColor;

			// Layout
			XTableLayoutView layoutStatus = new XTableLayoutView();
			layoutStatus.SetCellView(0, 0, _txtPurchaseStatus, XContentAlignment.BottomRight);
			layoutStatus.SetCellView(1, 0, _btnBuy, XContentAlignment.TopRight);

			if (IsNoAdsItem || IsProBetaReward)	// No badge above
			{
				//  Row 0: | badge + _txtTitle                | _txtPrice                         |
				//  Row 1: | _txtBestFor                      | _btnBuy / _txtStatus              |
				//  Row 2: | _txtDescription (spans both columns)                                 |
				XTableLayoutView layoutDetails = new XTableLayoutView();
				layoutDetails.SetCellView(0, 0, badgeView);
				layoutDetails.SetCellView(0, 1, _txtTitle);
				layoutDetails.SetColumnWidths(-1, -2);
				SetCellView(0, 0, layoutDetails);
				SetCellView(0, 1, _txtPrice);					// Top right
				
				SetCellView(1, 0, _txtBestFor);					// Bottom left
				SetCellView(1, 1, layoutStatus);

				SetCellView(2, 0, _txtDescription);				// Bottom span
				SetColSpan(_txtDescription, 2);
			}
			else
			{
				//  Row 0: | _txtTitle                        | _txtPrice                         |
				//  Row 1: | _txtDescription                  | _btnBuy / _txtStatus              |
				_txtTitle.TextAlign = XContentAlignment.BottomLeft;
				// With no badge row above, the title sits at the bottom of its cell with no bottom
				// margin, so it stays close to the description below. _txtBestFor gets no cell in
				// this layout even though OnBillingDataChanged still sets its text.
				_txtTitle.Margins = _txtTitle.Margins.WithBottomSetTo(0);

				_txtDescription.Margins = _txtDescription.Margins.WithTopSetTo(3);
				layoutStatus.Margins = layoutStatus.Margins.WithBottomSetTo(6);

				SetCellView(0, 0, _txtTitle);					// Top left
				SetCellView(0, 1, _txtPrice);
				
				SetCellView(1, 0, _txtDescription);				// Bottom left
				SetCellView(1, 1, layoutStatus);
			}

			SetColumnWidths(-2, -1);
		}
		private void OnBillingDataChanged()
		{
			// Layout is suspended so the many text and visibility changes below cause a single
			// relayout at ResumeLayout.
			SuspendLayout();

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
				 // Known product ids map to a level whose texts come from GetTitleDescription. The
				 // beta reward uses fixed texts, and any other id is logged and falls back to the
				 // store's own title and description.
				 if (productId == AppConfig.PRODUCTID_UPGRADE1 || productId == "subs_noads_1y")
					 GetTitleDescription(AppSubscriptionLevel.NoAds, out title, out bestFor, out description);
				else if (productId == "subs_pro1_1m")
					GetTitleDescription(AppSubscriptionLevel.Pro1, out title, out bestFor, out description);			
				else if (productId == "subs_pro2_1m")
					GetTitleDescription(AppSubscriptionLevel.Pro2, out title, out bestFor, out description);
				else if (productId == "subs_pro3_1m")
					GetTitleDescription(AppSubscriptionLevel.Pro3, out title, out bestFor, out description);
				else if (productId == "inapp_pro3_beta_reward")
				{
					title = "Pro Tournament 200\nBeta Tester Reward";
					bestFor = "Thanks for being a Beta Tester!";
					description = "Permanently unlocks all Pro Tournament 200 features.";
					// The closing note depends on ownership: without a purchase it tells how to
					// claim the reward, and with one it says no other upgrade is needed.
					if (_purchase == null)
						description += "\n\n* You can claim this upgrade by redeeming a Promotional Voucher provided by the developer.";
					else
						description += "\n\nIMPORTANT: There is no need to buy or renew any other Upgrade subscription.";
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
				// Price, button and status are hidden first and then shown case by case below, so
				// nothing stays visible from a previous item or state.
				_txtPrice.Visible = false;
				_btnBuy.Visible = false;
				_txtPurchaseStatus.Visible = false;

				// While the store item list is updating, only the status text shows and the price
				// and button stay hidden.
				if (XInAppBilling.AvailableItemsStatus == XInAppBillingStatus.Updating)
				{
					ShowPurchaseStatus("Updating...", ForeColor);
				}
				else
				{
					// A subscription always shows its price, but an in-app item shows it only when
					// it has not been bought.
					if (_billingItem.IsSubscription || (_billingItem.IsInApp && _purchase == null))
						ShowPrice();

					if (_purchase == null)				// No current purchase or subscription
						ShowBuyButton();
					else
					{
						// The checks run in order: pending, then failed verification, then a
						// completed in-app purchase, then a subscription that does or does not
						// auto-renew. So an unverified subscription reports failure even if it is
						// set to renew.
						if (_purchase.IsPending)
							ShowPurchaseStatus("Purchase\nPending", ForeColor);
						else if (!_purchase.IsVerified)
							ShowPurchaseStatus("Purchase\nFailed\nVerification", PurchaseStatusColorBad);
						else if (_billingItem.IsInApp)
							ShowPurchaseStatus("Purchased\nThank You!", PurchaseStatusColorGood);
						// Subscription
						else if (!_purchase.IsAutoRenewing)
							ShowPurchaseStatus("Subscription Active\nNot set to renew", PurchaseStatusColorBad);
						else
							ShowPurchaseStatus("Subscription Active\nThank You!", PurchaseStatusColorGood);
					}
				}
			}

			ResumeLayout();
		}
		private void ShowPrice()
		{
			if (_billingItem.IsSubscription)
			{
				// The price text follows the subscription period. An unrecognised period shows the
				// bare price and is logged.
				if (_billingItem.IsSubscription1Year)
					_txtPrice.Text = "Annual Subscription\n" + _billingItem.Price + " / year";
				else if (_billingItem.IsSubscription1Month)
					_txtPrice.Text = _billingItem.Price + " / month";
				else if (_billingItem.IsSubscription3Month)
					_txtPrice.Text = _billingItem.Price + " / 3 months";
				else if (_billingItem.IsSubscription6Month)
					_txtPrice.Text = _billingItem.Price + " / 6 months";
				else
				{
					_txtPrice.Text = _billingItem.Price;
					XLog.InternalError("Unrecognised subscription period: '" + _billingItem.SubscriptionPeriod + "'");
				}
				_txtPrice.Visible = true;
			}
			else
			{
				// The beta reward in-app item shows no price at all, with empty hidden text.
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
		private void ShowBuyButton()
		{
			// A row that already has a purchase shows status instead of a button, so reaching here
			// with one is logged and the button stays hidden.
			if (_purchase != null)
			{
				XLog.InternalError("Shouldn't show Buy button for active subscription level.");
				_btnBuy.Visible = false;
				return;
			}
			// The beta reward never gets a button. Any other in-app item is logged but still shows
			// a Buy button.
			if (_billingItem.IsInApp)
			{
				if (_billingItem.ProductId == "inapp_pro3_beta_reward")
				{
					_btnBuy.Visible = false;
					return;
				}
				XLog.InternalError("Should no longer show the In-App Item Buy button!");
				_btnBuy.Text = "Buy";
				_btnBuy.Visible = true;
				return;
			}
			// The label comes from comparing the integer values of the row's level and the current
			// level. For example, a row valued 3 against a current 1 gives "Upgrade", 1 against 3
			// gives "Downgrade", and equal values give "Manage Subscription".
			int subscriptionLevel = (int)_subscriptionLevel;
			int currentLevel = (int)AppConfig.SubscriptionLevel.Value;
			if (subscriptionLevel > currentLevel)
			{
				_btnBuy.Text = "Upgrade";
				_btnBuy.ButtonColor = ButtonColorUpgrade;
			}
			else if (subscriptionLevel < currentLevel)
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
		/// <summary>
		/// Sets the text, colour and visibility of the status view together, so a status never
		/// shows with old text or colour.
		/// </summary>
		private void ShowPurchaseStatus(string text, Color color)
		{
			_txtPurchaseStatus.Text = text;
			_txtPurchaseStatus.ForeColor = color;
			_txtPurchaseStatus.Visible = true;
		}
		#endregion
	}
}
