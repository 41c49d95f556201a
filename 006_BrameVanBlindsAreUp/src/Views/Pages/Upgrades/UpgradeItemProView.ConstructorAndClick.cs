/*
 * Builds the pro upgrade item: a themed background, zero bottom padding, and child views made by
 * Create.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Extras.InAppBilling;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Upgrades
{
	public partial class UpgradeItemProView : UpgradeItemBaseView
	{
		public UpgradeItemProView()
		{
			BackColor = Theme.ProUpgradeItemBackColor;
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

		protected override void OnClick(XViewUIEventArgs e)
		{
			// Taps on inner buttons are left to other handlers; tapping elsewhere shows order info
			// only once both the purchase and its billing item are stored.
			if (e.OriginatingView is XCustomButton)
			{
				return;
			}
			if (_purchased != null && _purchasedBillingItem != null)
			{
				RequestShowOrderInfo?.Invoke(_purchasedBillingItem, _purchased);
			}
		}
	}
}
