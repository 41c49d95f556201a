namespace BrameVan.BlindsAreUp.Features.League.Data;

public enum PointsTiebreakerType
{
	/// <summary>
	/// If tied on points, the player with the better record of finish positions wins
	/// </summary>
	FinishPositions,
	/// <summary>
	/// If tied on points, the player with the fewest games wins, then the better record of finish positions
	/// </summary>
	FewestGamesThenFinishPositions
}
