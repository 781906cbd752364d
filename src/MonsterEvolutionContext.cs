using System;
using UnityEngine;

/// <summary>
/// Snapshot of a monster's tier, shard and level state, taken before the popup animates a gain or
/// evolution.
/// </summary>
public class MonsterEvolutionContext
{
    public Definitions.MonsterDefinition Monster { get; private set; }
    public int ShardsGained { get; set; }
    public bool Evolved { get; set; }

	/// <summary>
	/// Monster may have been acquired from outside of Summon Portal
	/// </summary>
    public bool AvailableInPortal { get; set; }

    public bool ExtraShards { get; set; }

    public int OldTier { get; set; }
	public int OldShards { get; set; }
    public int OldLevel { get; set; }
		
    public MonsterEvolutionContext(Definitions.MonsterDefinition monster)
	{
		this.Monster = monster;
        // ExtraShards is true when the monster already holds more shards than the next tier needs.
        // For example, 30 shards with ShardCount 25 gives true, while exactly 25 gives false.
        this.ExtraShards = monster.Shards > monster.Evo.ShardCount;
        // Get EXISTING shards BEFORE gaining new monster
        SetOldState(monster);
	}

    public MonsterEvolutionContext(Definitions.MonsterDefinition monster, int shardsGained)
    {
        this.Monster = monster;
        this.ShardsGained = shardsGained;
        this.ExtraShards = monster.Shards > monster.Evo.ShardCount;

        // Get EXISTING shards BEFORE gaining new monster
        SetOldState(monster);

        // Take away shards gained to work out previous total
        this.OldShards = Mathf.Max(monster.Shards - shardsGained, 0);
    }

    public MonsterEvolutionContext(Definitions.MonsterDefinition monster, bool evolved)
    {
        this.Monster = monster;
        this.Evolved = evolved;
        this.ExtraShards = monster.Shards > monster.Evo.ShardCount;

        // Get EXISTING shards BEFORE gaining new monster
        SetOldState(monster);
    }
    
	/// <summary>
	/// Public so the popup can re-snapshot the state after an evolution, before it shows the extra
	/// shards.
	/// </summary>
	public void SetOldState(Definitions.MonsterDefinition monster)
	{
		this.OldTier = monster.Type.Tier;
		this.OldShards = monster.Shards;
		this.OldLevel = monster.Subtype.Level;
	}
}
