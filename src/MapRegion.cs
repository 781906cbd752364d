/*
 * Groups the MapNodes of one map zone and answers unlock and star queries over them; the owning
 * city fills the node list after construction.
 */
using System.Collections.Generic;
using Definitions;

public class MapRegion
{

	public MapRegion(MapZoneDefinition definition)
	{
		Definition = definition;
		Nodes = new List<MapNode>(definition.Nodes.Count);

		if (!string.IsNullOrEmpty(Definition.UnlockPricingIdentifier))
		{
			m_unlockPricingDefinition = PricingDatabase.Instance.GetDefinition(Definition.UnlockPricingIdentifier);
		}
	}

	public MapZoneDefinition Definition { get; private set; }
	public List<MapNode> Nodes { get; private set; }

	public PricingDefinition UnlockPricing
	{
		get { return m_unlockPricingDefinition; }
	}

	/// <summary>
	/// Returns the last node of the unbroken run of unlocked nodes from the start. With unlocked,
	/// unlocked, locked, unlocked it returns the second node, and it returns null when the first
	/// node is locked.
	/// </summary>
	public MapNode CurrentNode
	{
		get
		{
			MapNode node = null;
			for (int i = 0; i < Nodes.Count; ++i)
			{
				if (Nodes[i].Unlocked)
				{
					node = Nodes[i];
				}
				else
				{
					break;
				}
			}

			return node;
		}
	}

	/// <summary>
	/// An empty region counts as locked, while AllNodesUnlocked treats an empty region as all
	/// unlocked.
	/// </summary>
	public bool Unlocked {
		get {
			if(Nodes.Count > 0)
			{
				return Nodes[0].Unlocked;
			}
			return false;
		}
	}
	public bool AllNodesUnlocked
	{
		get
		{
			for (int i = 0; i < Nodes.Count; ++i)
			{
				if (!Nodes[i].Unlocked)
				{
					return false;
				}
			}

			return true;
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

	private PricingDefinition m_unlockPricingDefinition;

	/// <summary>
	/// Maximum stars, three per node: 5 nodes give 15.
	/// </summary>
	public int UnlockStars
	{
		get { return Nodes.Count * 3; }
	}
}
