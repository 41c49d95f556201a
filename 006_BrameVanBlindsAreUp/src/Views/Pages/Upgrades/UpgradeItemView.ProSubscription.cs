/*
 * Pro subscription status is true for any subscription level at or above Pro1.
 */
using XLib;
using XLib.Views;
using XLib.Drawing;
using XLib.Extras.InAppBilling;
using System.Runtime.CompilerServices;

namespace BrameVan.BlindsAreUp.Views.Pages.Upgrades
{
    public partial class UpgradeItemView : UpgradeItemBaseView
    {
        protected bool IsProSubscription => _subscriptionLevel >= AppSubscriptionLevel.Pro1;
    }
}
