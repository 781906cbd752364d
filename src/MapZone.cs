/*
 * Holds a map zone's unlock, completion and battle-type flags with its definition and ordered node
 * list, and answers progress questions by scanning nodes in list order.
 */
using System.Collections.Generic;
using Definitions;

public class MapZone
{
    public bool IsUnlocked;
    public bool IsCompleted;
    public BattleType BattleType;
    private MapZoneDefinition m_definition;
    
    public List<MapNode> Nodes = new List<MapNode>();

    public MapZone(MapZoneDefinition definition)
    {
        m_definition = definition;
    }

    public MapZoneDefinition Definition
    {
        get { return m_definition; }
    }

    public bool AllNodesCompleted()
    {
        foreach (MapNode node in Nodes)
        {
            if (!node.Finished)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the first unfinished node, or null when every node is finished or the list is empty;
    /// AllNodesCompleted returns true in those same cases.
    /// </summary>
    public MapNode GetCurrentNode()
    {
        foreach (MapNode node in Nodes)
        {
            if (!node.Finished)
            {
                return node;
            }
        }

        return null;
    }
}
