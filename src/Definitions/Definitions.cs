/*
 * Plain serializable data holders: a difficulty groups its area definitions under Cities, and a
 * zone carries an identifier, names and node definitions.
 */
namespace Definitions
{
  using System;
  using System.Collections.Generic;

  [Serializable]
  public class MapDifficultyDefinition
  {
    public MM.Online.Models.MapDifficulty Difficulty;
    public List<MapAreaDefinition> Cities = new List<MapAreaDefinition>();
  }

  [Serializable]
  public class MapZoneDefinition
  {
    public int Identifier;
    public string TerritoryName;
    public string UnlockPricingIdentifier;
    /// <summary>
    /// Starts as an empty list, so a newly constructed zone has no nodes but not null.
    /// </summary>
    public List<MapNodeDefinition> Nodes = new List<MapNodeDefinition>();
  }
}
