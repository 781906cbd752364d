using System;

/// <summary>
/// A map the player can be on (campaign or event): its current city, and the events raised for
/// every map when a city or a node changes.
/// </summary>
public abstract class PlayerStateMapBase : IMapProgression
{
	public static Action<MapCity> MapCityUpdated = (MapCity c) => {};
	public static Action<MapNode> MapNodeUpdated = (MapNode n) => {};

	protected MapCity m_city;

	public MapCity City { get { return m_city; } }

	public abstract void NodeStarted( MapNode node );

	public abstract void NodeFinished( MapNode node );
}
