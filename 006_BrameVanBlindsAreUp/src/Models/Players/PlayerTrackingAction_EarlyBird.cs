/*
 * Declares the early-bird tracking action through base-constructor arguments alone; its last
 * argument is the same one the player action passes.
 */
using System.Drawing;

namespace BrameVan.BlindsAreUp.Models.Players
{
	public class PlayerTrackingAction_EarlyBird : PlayerTrackingAction
	{
		public PlayerTrackingAction_EarlyBird()
			: base(PlayerTrackingValue.EarlyBird, "Early Bird", "Early Birds", Color.Green, "EarlyBirds", "MaxPlayers")
		{
		}
	}
}
