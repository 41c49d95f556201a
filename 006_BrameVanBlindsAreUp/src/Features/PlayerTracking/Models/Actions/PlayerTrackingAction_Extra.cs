/*
 * Declares the extras action, which only sets its type, label, colour and the Extras, MaxExtras
 * and ShowExtras names, passing null for the per-player member.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using BrameVan.BlindsAreUp.Models;


namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models.Actions
{
    public class PlayerTrackingAction_Extra : PlayerTrackingAction
    {
        public PlayerTrackingAction_Extra() : base(PlayerTrackingType.Extra, "Extra", "Extras", Color.DarkGoldenrod, nameof(XPayoutCalculatorModel.Extras), nameof(XPayoutCalculatorModel.MaxExtras), nameof(GameStatusModel.ShowExtras), null)
        {
        }
    }
}
