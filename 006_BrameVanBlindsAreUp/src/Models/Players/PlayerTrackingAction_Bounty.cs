/*
 * Declares the bounty tracking action through base-constructor arguments alone and overrides none
 * of the base behaviour.
 */
using System.Drawing;

namespace BrameVan.BlindsAreUp.Models.Players
{
	public class PlayerTrackingAction_Bounty : PlayerTrackingAction
	{
		public PlayerTrackingAction_Bounty()
			: base(PlayerTrackingValue.Bounty, "Bounty", "Bounties", Color.DarkSlateBlue, "BountiesUserOrLinked", "MaxTotalBounties")
		{
		}
	}
}
