/*
 * Serializable record for an evolution: type, tier, shard count, duration in minutes, start cost
 * and skip costs.
 */
using System;
using System.Collections.Generic;

namespace Definitions {
  [Serializable]
  public class MonsterEvolution {
    public string Type;
    public int Tier;
    public int ShardCount;
    public int EvoTimeMinutes;
    public PricingDefinition CostToInitiate;
    public List<PricingDefinition> CostToSkip = new List<PricingDefinition>();
  }
}
