/*
 * Declares the add-on tracking action through base-constructor arguments alone and adds no
 * behaviour of its own.
 */
using System.Drawing;

namespace BrameVan.BlindsAreUp.Models.Players
{
	public class PlayerTrackingAction_AddOn : PlayerTrackingAction
	{
		public PlayerTrackingAction_AddOn()
			: base(PlayerTrackingValue.AddOn, "Add-on", "Add-ons", Color.SeaGreen, "AddOns", "MaxTotalAddOns")
		{
		}
	}
}
