namespace BrameVan.BlindsAreUp.Models.Players
{
	/// <summary>
	/// Values are indices into PlayerTrackingAction.Actions, so their order must match that list.
	/// </summary>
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

	/// <summary>
	/// An add or undo of one tracking value.
	/// </summary>
	public struct PlayerTrackingOp
	{
		public readonly bool Add;
		public readonly PlayerTrackingValue PlayerTrackingValue;

		public PlayerTrackingOp(bool add, PlayerTrackingValue playerTrackingValue)
		{
			this.Add = add;
			this.PlayerTrackingValue = playerTrackingValue;
		}

		public PlayerTrackingAction Action
		{
			get
			{
				return PlayerTrackingAction.Actions[(int)this.PlayerTrackingValue];
			}
		}
	}
}
