/*
 * Declares the rebuy tracking action through base-constructor arguments alone and adds no
 * behaviour of its own.
 */
using System.Drawing;

namespace BrameVan.BlindsAreUp.Models.Players
{
	public class PlayerTrackingAction_Rebuy : PlayerTrackingAction
	{
		public PlayerTrackingAction_Rebuy()
			: base(PlayerTrackingValue.Rebuy, "Rebuy", "Rebuys", Color.SeaGreen, "Rebuys", "MaxTotalRebuys")
		{
		}
	}
}
