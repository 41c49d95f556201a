using System;
using System.Drawing;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Extras.InAppBilling;
using XLib.Graphics;
using XLib.Text;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Upgrades
{
	public partial class UpgradeItemProView : UpgradeItemBaseView
	{
		/// <summary>
		/// One card holding a section for each of the three pro tiers plus shared title and benefit
		/// text.
		/// </summary>
		public UpgradeItemProView()
		{
			BackColor = Theme.ProUpgradeItemBackColor;
			// The bottom padding is dropped so the last tier section sits flush with the card's
			// border.
			Padding = Padding.WithBottomSetTo(0);
			Create();
		}

		public bool HasBoughtUpgrade1
		{
			set
			{
				Set(value, "HasBoughtUpgrade1");
			}
		}

		void Create()
		{
			_proIconView = CreateProBadge(Font.Size * 1.5f);
			_proIconView.Margins = _proIconView.Margins.WithBottomSetTo(0);
			_txtTitle = CreateTitleTextView();
			_txtTitle.Text = "Tournament";
			_txtTitle.Margins = _txtTitle.Margins.WithBottomSetTo(0);
			_txtTitle.ForeColor = _proIconView.ForeColor;
			var _txtPurchaseStatus = new XTextView("Monthly Subscription");
			_txtPurchaseStatus.FontSize = _fontSizeSmaller;
			_txtPurchaseStatus.TextAlign = XContentAlignment.BottomCenter;
			_txtPurchaseStatus.MarginsAll = 6;
			_titleLayout = new XTableLayoutView();
			_titleLayout.SetCellView(0, 0, _proIconView);
			_titleLayout.SetCellView(0, 1, _txtTitle);
			_titleLayout.SetCellView(0, 2, _txtPurchaseStatus);
			// Negative widths look like relative weights, giving the title column about twice the
			// width of the badge and status columns.
			_titleLayout.SetColumnWidths(new float[]
			{
				-1f,
				-2f,
				-1f
			});
			_txtBestFor = CreateBestForTextView();
			_txtBestFor.Text = "Advanced features for multi-table tournaments and professional-looking home games.";
			_txtBestFor.Margins = _txtBestFor.Margins.WithTopSetTo(0);
			_txtDescription = CreateDescriptionTextView();
			_txtDescription.Text = "+ All the benefits of No Ads Plus" + GetProDescriptionBenefits();
			_upgradeSectionPro1 = new UpgradeItemView(AppSubscriptionLevel.Pro1);
			_upgradeSectionPro2 = new UpgradeItemView(AppSubscriptionLevel.Pro2);
			_upgradeSectionPro3 = new UpgradeItemView(AppSubscriptionLevel.Pro3);
			int rowIndex = 0;
			SetCellView(rowIndex++, 0, _titleLayout);
			SetCellView(rowIndex++, 0, _txtBestFor);
			SetCellView(rowIndex++, 0, _txtDescription);
			SetCellView(rowIndex++, 0, _upgradeSectionPro1);
			SetCellView(rowIndex++, 0, _upgradeSectionPro2);
			SetCellView(rowIndex++, 0, _upgradeSectionPro3);
		}

		/// <summary>
		/// Must be called before a new round of SetBillingData calls, or the single-purchase assert
		/// fires on stale data.
		/// </summary>
		public override void ClearBillingData()
		{
			_purchasedBillingItem = null;
			_purchased = null;
			_purchasedSubscriptionLevel = AppSubscriptionLevel.None;
			_upgradeSectionPro1.ClearBillingData();
			_upgradeSectionPro2.ClearBillingData();
			_upgradeSectionPro3.ClearBillingData();
		}

		public override void SetBillingData(XInAppBillingItem billingItem, XInAppBillingPurchase purchase, AppSubscriptionLevel subscriptionLevel)
		{
			// Records the purchased tier; a second purchase across tiers trips the assert and the
			// later tier wins, which is Pro1 given the page's Pro3, Pro2, Pro1 order.
			if (purchase != null)
			{
				XLog.Assert(_purchased == null, "Multiple subscriptions detected!");
				_purchasedBillingItem = billingItem;
				_purchased = purchase;
				_purchasedSubscriptionLevel = subscriptionLevel;
			}
			switch (subscriptionLevel)
			{
				case AppSubscriptionLevel.Pro1:
					{
						_upgradeSectionPro1.SetBillingData(billingItem, purchase, subscriptionLevel);
						break;
					}

				case AppSubscriptionLevel.Pro2:
					{
						_upgradeSectionPro2.SetBillingData(billingItem, purchase, subscriptionLevel);
						break;
					}

				case AppSubscriptionLevel.Pro3:
					{
						_upgradeSectionPro3.SetBillingData(billingItem, purchase, subscriptionLevel);
						break;
					}

				default:
					{
						var message = string.Format("Unsuported Pro Subscription level: {0}", subscriptionLevel);
						XLog.Error(message);
						break;
					}
			}
		}

		protected override void OnClick(XViewUIEventArgs e)
		{
			// Button clicks are left for the page to handle as purchases; clicks elsewhere on the
			// card ask for the order info of the purchased tier.
			if (e.OriginatingView is XCustomButton)
			{
				return;
			}
			if (_purchased != null && _purchasedBillingItem != null)
			{
				RequestShowOrderInfo?.Invoke(_purchasedBillingItem, _purchased);
			}
		}

		public event Action<XInAppBillingItem, XInAppBillingPurchase> RequestShowOrderInfo;
	}
}
