/// <summary>
/// Story trigger points at the start and end of events and map nodes.
/// </summary>
public enum StoryType
{
	EventStart,
	EventEnd,
	MapNodeStart,
	MapNodeEnd
}
