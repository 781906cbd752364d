/// <summary>
/// Receives notice when a MapNode starts and when it finishes.
/// </summary>
public interface IMapProgression
{
	void NodeStarted(MapNode node);

	void NodeFinished(MapNode node);
}
