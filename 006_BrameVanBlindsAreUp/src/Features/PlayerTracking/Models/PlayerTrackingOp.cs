/*
 * Represents one tracking operation as an add-or-undo flag paired with a tracking type. Shortcut
 * flags cover the common pairings of type and direction, and Action looks up the matching action
 * object using the type's integer value.
 */
namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models
{
	public enum PlayerTrackingValue
	{
		Player,
		Knockout,
		Rebuy,
		AddOn,
		Bounty,
		EarlyBird,
		Extra,
	}

	public struct PlayerTrackingOp
	{
		public readonly bool IsAdd;
		public readonly PlayerTrackingType PlayerTrackingType;

		public PlayerTrackingOp(bool add, PlayerTrackingType playerTrackingType)
		{
			this.IsAdd = add;
			this.PlayerTrackingType = playerTrackingType;
		}

		public bool IsUndo => !IsAdd;
		public bool IsAddPlayer => IsAdd && PlayerTrackingType == PlayerTrackingType.Player;
		public bool IsUndoPlayer => IsUndo && PlayerTrackingType == PlayerTrackingType.Player;
		public bool IsAddKnockout => IsAdd && PlayerTrackingType == PlayerTrackingType.Knockout;
		public bool IsUndoKnockout => IsUndo && PlayerTrackingType == PlayerTrackingType.Knockout;
		public bool IsAddRebuy => IsAdd && PlayerTrackingType == PlayerTrackingType.Rebuy;

		public PlayerTrackingAction Action
		{
			get
			{
				// The type's integer value is used directly as the index, so the Actions table
				// must be ordered to match the type's declared values.
				return PlayerTrackingAction.Actions[(int)this.PlayerTrackingType];
			}
		}
	}
}
