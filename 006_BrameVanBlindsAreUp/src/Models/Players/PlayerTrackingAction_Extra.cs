/*
 * Declares the extra tracking action through base-constructor arguments alone and adds no
 * behaviour of its own.
 */
using System.Drawing;

namespace BrameVan.BlindsAreUp.Models.Players
{
	public class PlayerTrackingAction_Extra : PlayerTrackingAction
	{
		public PlayerTrackingAction_Extra()
			: base(PlayerTrackingValue.Extra, "Extra", "Extras", Color.DarkGoldenrod, "Extras", "MaxExtras")
		{
		}
	}
}
