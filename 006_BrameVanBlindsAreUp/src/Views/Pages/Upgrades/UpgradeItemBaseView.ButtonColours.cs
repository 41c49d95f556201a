/*
 * A static constructor sets the shared button colours: black for normal text, goldenrod darkened
 * by XUtils.Darken for pro-upgrade text, light green for upgrades, and light yellow for downgrades
 * and subscription changes.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Upgrades
{
	public abstract partial class UpgradeItemBaseView : XTableLayoutView
	{

        static UpgradeItemBaseView()
        {
            ButtonTextColorNormal = Color.Black;
            ButtonTextColorProUpgrade = XUtils.Darken(Color.Goldenrod, 0.5);
            ButtonColorUpgrade = Color.LightGreen;
            ButtonColorDowngrade = Color.LightYellow;
            ButtonColorChangeSubscription = Color.LightYellow;
        }
    }
}
