/*
 * Builds the runtime model of one map city from its definition. Each zone becomes a MapRegion and
 * each zone node becomes a MapNode, kept both in its region and in one flat list. Progress queries
 * such as stars, completion and the current node are summed or scanned over those nodes on every
 * call.
 */
using System.Collections.Generic;
using Definitions;

public class MapCity
{
	public MapCity(IMapProgression handler, MapAreaDefinition definition, MapAreaDefinition nextCityDefinition, bool isEventMap = false)
	{
		Nodes = new List<MapNode>();
		Regions = new List<MapRegion>();

		CityResource = isEventMap ? GameManifest.Instance.EventCities.GetCityResource(definition) : GameManifest.Instance.Cities.GetCityResource(definition);
		m_definition = definition;
		m_nextCityDefinition = nextCityDefinition;

		for (int j=0; j < m_definition.Zones.Count; ++j)
		{
			var zone = m_definition.Zones[j];
			var region = new MapRegion(zone);

			for (int i = 0; i < zone.Nodes.Count; ++i)
			{
				var node = zone.Nodes[i];
				// Index is the node's position in the flat list across all zones, so zones of 3
				// and 2 nodes give the second zone's nodes indices 3 and 4.
				var mapNode = new MapNode(handler, node, Nodes.Count, isEventMap);
				region.Nodes.Add(mapNode);
				Nodes.Add(mapNode);
			}
			
			Regions.Add(region);
		}
		

		// The unlock price comes from the next city's definition, so Unlocked below tests this
		// city's star total against that MapStar requirement.
		if (m_nextCityDefinition != null && !string.IsNullOrEmpty(m_nextCityDefinition.UnlockPricingIdentifier))
		{
			m_unlockPricingDefinition = PricingDatabase.Instance.GetDefinition(m_nextCityDefinition.UnlockPricingIdentifier);
		}
	}

	public MapAreaDefinition Definition
	{
		get { return m_definition; }
	}

	public List<MapNode> Nodes { get; private set; }
	public List<MapRegion> Regions { get; private set; }

	public MapAreaDefinition NextCity
	{
		get { return m_nextCityDefinition; }
	}

	public PricingDefinition UnlockPricing
	{
		get { return m_unlockPricingDefinition; }
	}

	public MapCityResource CityResource { get; private set; }

	/// <summary>
	/// True only when every node has cleanup started; a city with no nodes counts as complete.
	/// </summary>
	public bool FullyComplete
	{
		get
		{
			for (int i = 0; i < Nodes.Count; ++i)
			{
				if (!Nodes[i].CleanupStarted)
				{
					return false;
				}
			}

			return true;
		}
	}
	public bool LastNodePlayeed
	{
		get
		{
			var node = Nodes[Nodes.Count - 1];
			return node.Finished;
		}
	}
	public bool CanProceedToNextCity
	{
		get
		{
			return LastNodePlayeed;
		}
	}

	public MapNode CurrentNode
	{
		get
		{
			MapNode node = null;
			// The last region that has a current node wins, so later zones take precedence.
			for (int i = 0; i < Regions.Count; ++i)
			{
				if (Regions[i].CurrentNode != null)
				{
					node = Regions[i].CurrentNode;
				}
			}

			return node;
		}
	}

	public bool Unlocked
	{
		get
		{
			if (m_unlockPricingDefinition != null)
			{
				return Stars >= m_unlockPricingDefinition.MapStar;
			}
			else
			{
				return true;
			}
		}
	}

	public int Stars
	{
		get
		{
			var stars = 0;
			for (int i = 0; i < Nodes.Count; ++i)
			{
				stars += Nodes[i].Stars;
			}
			return stars;
		}
	}

	private MapAreaDefinition m_definition;
	private MapAreaDefinition m_nextCityDefinition;
	private PricingDefinition m_unlockPricingDefinition;
}
