using System;
using BrameVan.BlindsAreUp.Features.Tourney.Models;
using BrameVan.BlindsAreUp.Models;

namespace BrameVan.BlindsAreUp
{
	/// <summary>
	/// One event of a running tournament as TourneyEvents raises it: its category and text, the
	/// level it happened in and when.
	/// </summary>
	public class TourneyEvent
	{
		public readonly DateTime TimeLocal;
		public readonly TourneyEventCategory Category;
		public readonly int Level;
		public readonly bool IsOnBreak;
		public readonly string Text;

		public TourneyEvent(TourneyEventCategory category, XBlindsModel blindsModel, string text)
		{
			TimeLocal = DateTime.Now;
			Category = category;
			Level = blindsModel.CurrentLevel;
			IsOnBreak = blindsModel.IsOnBreak;
			Text = text;
		}

		public BrameVan.BlindsAreUp.Features.Players.Models.Player Player { get; set; }

		public BrameVan.BlindsAreUp.Features.PlayerTracking.Models.PlayerTrackingOp PlayerAction { get; set; }
	}
}
