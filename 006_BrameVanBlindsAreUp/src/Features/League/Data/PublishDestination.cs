/*
 * Describes a publish target. An empty id passed to the constructor is replaced by a new Guid, and
 * LastPublished starts at DateTime.MinValue.
 */
namespace BrameVan.BlindsAreUp.Features.League.Data;

public struct PublishDestination
{
	public readonly Guid PublishId;
	public string DestinationFilePath;
	public DateTime LastPublished;

	public PublishDestination(Guid publishId)
	{
		PublishId = publishId == Guid.Empty
			? Guid.NewGuid()
			: publishId;
		DestinationFilePath = "";
		LastPublished = DateTime.MinValue;
	}
}
