/*
 * Holds the editor-filled tables of monsters, tiers, levelling, skills, costs, artefacts and
 * rewards, reached through Instance from the game manifest. Lookups are linear scans or List.Find
 * over these lists and give null or false on a miss. GetDefinition combines a description with a
 * MonsterType blended by tier and shards, the subtype for a level and the evo entry for the tier.
 * The two ConstructMonsterSkills overloads then walk the description's per-tier skill slots: one
 * fills skill lists on the definition, the other builds live skill objects on a Monster, priced
 * from its SkillGemCost by slot index.
 */
using System;
using System.Collections.Generic;
using Definitions;
using System.Linq;
using Skills;
using UnityEngine;

namespace Definitions
{
public class MonstersDatabase : ScriptableObject
{
	// set these in the Editor
	public List<MonsterDescription> MonsterDescriptions = new List<MonsterDescription>();
	public List<PlayerLevellingDefinition> PlayerLevelling = new List<PlayerLevellingDefinition>();
	public List<MonsterEvoDefinition> Evos = new List<MonsterEvoDefinition>();
	public List<MonsterType> Types = new List<MonsterType>();
	public List<MonsterSubtype> Subtypes = new List<MonsterSubtype>();
    public List<MonsterSkillDefinition> Skills = new List<MonsterSkillDefinition>();
    public List<SkillBehaviourDefinition> SkillBehaviours = new List<SkillBehaviourDefinition>();
    public List<ActivatedSkillDefinition> ActivatedSkills = new List<ActivatedSkillDefinition>();
    public List<PassiveSkillDefinition> PassiveSkills = new List<PassiveSkillDefinition>();
    public List<BoardSkillDefinition> BoardSkills = new List<BoardSkillDefinition>();
    public List<DefensiveSkillDefinition> DefensiveSkills = new List<DefensiveSkillDefinition>();
    public List<SkillGemCost> SkillGemCost = new List<SkillGemCost>();
    public List<MonsterLeveling> MonsterLeveling = new List<MonsterLeveling>();
    public List<ABTestDefinition> ABTestDefinitions = new List<ABTestDefinition>();
    public List<ArtefactDefinition> ArtefactDefinitions = new List<ArtefactDefinition>();
    public List<RewardDefinition> Rewards = new List<RewardDefinition>();

	/// <summary>
	/// Casts the manifest's Database object; the explicit cast throws if that object is of another
	/// type.
	/// </summary>
	public static MonstersDatabase Instance { get { return (MonstersDatabase)GameManifest.Instance.Database; } }
    private static MonstersDatabase s_instance = null;
	
	/// <summary>
	/// Returns the first entry whose Level equals level, or null when the table has none.
	/// </summary>
	public PlayerLevellingDefinition GetPlayerLevelling(int level)
	{
		for(int i=0; i < PlayerLevelling.Count; ++i)
		{
			PlayerLevellingDefinition levelling = PlayerLevelling[i];
			if(levelling.Level == level)
			{
				return levelling;
			}
		}
		return null; // no matching player level
	}
	
	/// <summary>
	/// Blends the stats of this tier toward the next tier by shard progress. Both the type
	/// identifier and the tier are matched.
	/// </summary>
	public MonsterType GetType(string typeIdentifier, int tier, int shards)
	{
		// Builds a new MonsterType rather than editing table rows. Tier and Type come from the
		// current tier's row. Shards keeps the caller's uncapped count because it is set before
		// the clamp below.
		MonsterType type = new MonsterType();
		
		MonsterType baseType    = Types.Find( m => (m.Type == typeIdentifier && m.Tier == tier) );
		// The row one tier up is the end point of the blend.
		MonsterType nextType    = Types.Find( m => (m.Type == typeIdentifier && m.Tier == (tier+1)) );
		
		type.Tier = baseType.Tier;
		type.Shards = shards;
		type.Type = baseType.Type;
		
		// The evo row for the current tier supplies the number of shards that fills the tier.
		MonsterEvoDefinition evo = Evos.Find( e => (e.Tier == tier));
		int shardCount = evo.ShardCount;
		
		// shards can only gain until the next tier,
		// if your the max level you can continue to gather shards
		// no tier increase
		if ( tier < GetMaxTierAllowed() )
		{
			// Example: with shardCount 100, 150 shards at tier 3 become 100, so t reaches exactly
			// 1.
			shards = Mathf.Min(shards, shardCount);
		}
		
		// Example: 25 of 100 shards gives t = 0.25, so a DamageMultiplier of 1.0 with 2.0 on the
		// next tier blends to 1.25. Mathf.Lerp clamps t to 0..1, so extra shards at the top tier
		// still stop at the next row's values.
		float t = (float)shards / (float)shardCount;
		
		type.DamageMultiplier 				    = Mathf.Lerp(baseType.DamageMultiplier, nextType.DamageMultiplier, t);
		type.HealthMultiplier 				    = Mathf.Lerp(baseType.HealthMultiplier, nextType.HealthMultiplier, t);
		type.CriticalChanceMultiplier 		    = Mathf.Lerp(baseType.CriticalChanceMultiplier, nextType.CriticalChanceMultiplier, t);
		type.ArmourDamageInverseMultiplier 	    = Mathf.Lerp(baseType.ArmourDamageInverseMultiplier, nextType.ArmourDamageInverseMultiplier, t);

		return type;
	}
	
	/// <summary>
	/// Returns the first row that matches both subtype and level, or null.
	/// </summary>
	public MonsterSubtype GetSubtype(string subtypeIdentifier, int level)
	{
        MonsterSubtype subtype = null;
		for(int i=0; i < Subtypes.Count; ++i)
		{
			MonsterSubtype s = Subtypes[i];
			if(s.Subtype == subtypeIdentifier && s.Level == level)
			{
                subtype = s;
                break;
			}
		}
        return subtype;
	}
	
	/// <summary>
	/// Null when no evo row has this tier.
	/// </summary>
	public MonsterEvoDefinition GetEvo(int tier)
	{
		MonsterEvoDefinition evo = Evos.Find(e => (e.Tier == tier));
		return evo;
	}
	
	public int GetMaxTier()
	{
		// the total number of tiers
		return 8;
	}
	
	/// <summary>
	/// ConstructMonsterSkills writes the same 7 as a literal for useMaxTier instead of calling
	/// this.
	/// </summary>
	public int GetMaxTierAllowed()
	{
		// same as MaxTier but tier 8 is not reachable
		return 7;
	}

    /// <summary>
    /// This scan has no break, so when several rows share identifier and level the last one wins;
    /// null when none match.
    /// </summary>
    public MonsterLeveling GetLeveling(string subtypeIdentifier, int level)
    {
        MonsterLeveling monsterLeveling = null;
        for (int i = 0; i < MonsterLeveling.Count; ++i)
        {
            MonsterLeveling t = MonsterLeveling[i];
            if (t.Identifier == subtypeIdentifier && t.Level == level)
            {
                monsterLeveling = t;
            }
        }

        return monsterLeveling;
    }
	
	/// <summary>
	/// The first match wins; monster is null whenever false is returned.
	/// </summary>
	public bool GetMonster(string identifier, out MonsterDescription monster)
	{
		monster = null;
		for(int i=0; i < MonsterDescriptions.Count; ++i)
		{
			MonsterDescription m = MonsterDescriptions[i];
			if(m.Identifier == identifier)
			{
				monster = m;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Null when the identifier is unknown. Otherwise type, subtype and evo are resolved from the
	/// given tier, shards and level and passed to the MonsterDefinition constructor.
	/// </summary>
	public MonsterDefinition GetDefinition(string monsterIdentifier, int tier, int shards, int level)
	{
		MonsterDescription m;
		MonsterDefinition monster = null;
		if(GetMonster(monsterIdentifier, out m))
		{
			monster = new MonsterDefinition(m, GetType(m.TypeIdentifier, tier, shards), GetSubtype(m.SubtypeIdentifier, level), GetEvo(tier));
		}
		return monster;
	}

    /// <summary>
    /// Logs an error and returns null when the monster has no cost row.
    /// </summary>
    public SkillGemCost GetSkillGemCost(string monsterIdentifier)
    {
        for (int i = 0; i < SkillGemCost.Count; ++i)
        {
            SkillGemCost t = SkillGemCost[i];

            if (t.Identifier == monsterIdentifier)
            {
                return t;
            }
        }

        MelriLor.Core.Log.Error("Missing Skill Gem Cost: {0}", monsterIdentifier);

        return null;
    }

    /// <summary>
    /// Maps a skill to its cost by slot position: the last index of skillId in SkillIdentifiers
    /// indexes SkillCost. Example: slots [A, empty, B, A] with skillId A give index 3, so
    /// SkillCost[3] is returned. An absent id, or an index past the end of SkillCost, gives 0.
    /// </summary>
    public int GetSkillChargeCost(MonsterDefinition monsterDefinition, string skillId)
    {
        SkillGemCost skillGemCost = GetSkillGemCost(monsterDefinition.Description.Identifier);

        int index = monsterDefinition.Description.SkillIdentifiers.FindLastIndex(id => id == skillId);

        if (index >= 0 && index < skillGemCost.SkillCost.Count)
        {
            return skillGemCost.SkillCost[index];
        }

        return 0;
    }

    /// <summary>
    /// Walks the slots from the monster's current tier down to 0, skipping empty ones, and returns
    /// the passive of the highest PASSIVE slot; null when none is passive.
    /// </summary>
    public PassiveSkillDefinition GetBestPassiveSkill(MonsterDefinition monsterDefinition)
    {
        for (int i = monsterDefinition.Type.Tier; i >= 0; --i)
        {
            string skillIdentifier = monsterDefinition.Description.SkillIdentifiers[i];

            if (string.IsNullOrEmpty(skillIdentifier))
            {
                continue;
            }

            MonsterSkillDefinition skillDefinition = Skills.Find(skill => skill.Identifier == skillIdentifier);

            if (skillDefinition.SkillType == "PASSIVE")
            {
                // The passive is found by the slot identifier itself, not by the entry's Skill
                // field.
                return PassiveSkills.Find(skill => skill.Identifier == skillIdentifier);
            }
        }

        return null;
    }

    ///// Construct Monster Skills ||||||||||||||||||||||||||||||||||||||||||||||||
    public void ConstructMonsterSkills(MonsterDefinition monsterDefinition, bool useMaxTier)
    {
        // The four lists are replaced rather than cleared. Each call therefore rebuilds them from
        // scratch, and lists handed out earlier keep their old contents.
        monsterDefinition.ActiveSkillDefinitions = new List<ActivatedSkillDefinition>();
        monsterDefinition.PassiveSkillDefinitions = new List<PassiveSkillDefinition>();
        monsterDefinition.BoardSkillDefinitions = new List<MonsterSkillDefinition>();
        monsterDefinition.PassiveRaidSkillDefinitions = new List<PassiveSkillDefinition>();

        // With useMaxTier every slot up to tier 7 is read; otherwise only slots up to the current
        // tier, inclusive. Example: tier 2 reads slots 0, 1 and 2.
        int maxTier = useMaxTier ? 7 : monsterDefinition.Type.Tier;
        for (int i = 0; i <= maxTier; ++i)
        {
            string skillIdentifier = monsterDefinition.Description.SkillIdentifiers[i];

            if (string.IsNullOrEmpty(skillIdentifier))
            {
                continue;
            }

            // This is the shared row for the slot; its fields are copied into the per-monster
            // entry below.
            MonsterSkillDefinition sharedSkillDefinition = Skills.Find(skill => skill.Identifier == skillIdentifier);
            // A copy for this monster, so the tier it unlocks at is not written into the shared
            // database entry that other monsters with this skill read.
            MonsterSkillDefinition monsterSkillDefinition = new MonsterSkillDefinition
            {
                Identifier = sharedSkillDefinition.Identifier,
                SkillType = sharedSkillDefinition.SkillType,
                Skill = sharedSkillDefinition.Skill,
                GemType = sharedSkillDefinition.GemType,
                TierUnlocked = i
            };

            if (monsterSkillDefinition.SkillType == "ACTIVE")
            {
                // Active skills are looked up by the entry's Skill field, while passives below use
                // the slot identifier.
                ActivatedSkillDefinition skill = ActivatedSkills.Find(s => s.Identifier == monsterSkillDefinition.Skill);

                monsterDefinition.ActiveSkillDefinitions.Add(skill);
            }
            else if (monsterSkillDefinition.SkillType == "PASSIVE")
            {
                PassiveSkillDefinition skill = PassiveSkills.Find(s => s.Identifier == skillIdentifier);

                monsterDefinition.PassiveSkillDefinitions.Add(skill);
            }
            else if (monsterSkillDefinition.SkillType == "BOARD")
            {
                // Board skills keep the per-monster copy, so TierUnlocked records the slot they
                // came from.
                monsterDefinition.BoardSkillDefinitions.Add(monsterSkillDefinition);
            }
        }
        // Here the defensive identifier is looked up among PassiveSkills and fills the raid
        // passive list; the Monster overload uses DefensiveSkills instead.
        string defensiveSkillId = monsterDefinition.Description.DefensiveSkillIdentifier;
        if (!string.IsNullOrEmpty(defensiveSkillId))
        {
            PassiveSkillDefinition passiveSkillDefinition = PassiveSkills.Find(s => s.Identifier == defensiveSkillId);

            if (passiveSkillDefinition)
            {
                monsterDefinition.PassiveRaidSkillDefinitions.Add(passiveSkillDefinition);
            }
        }
        // Called only after all slots and the defensive entry have been added, so it sees the
        // complete lists.
        monsterDefinition.CleanUpActiveSkills();
    }

    public void ConstructMonsterSkills(Monster monster)
    {
        // Builds live skills on the monster for slots up to its current tier; PASSIVE slots are
        // not built here.
        MonsterDescription monsterDescription = monster.Definition.Description;

        // Every slot cost and power-gem cost below comes from this row, indexed the same way as
        // the slots.
        SkillGemCost skillGemCost = GetSkillGemCost(monsterDescription.Identifier);

        for (int i = 0; i <= monster.Definition.Type.Tier; ++i)
        {
            string skillId = monsterDescription.SkillIdentifiers[i];

            if (string.IsNullOrEmpty(skillId))
            {
                continue;
            }

            MonsterSkillDefinition monsterSkillDefinition = Skills.Find(skill => skill.Identifier == skillId);

            // An unknown skill id logs and returns at once. Later slots, the defensive skill and
            // the standard power gems are then not built.
            if (monsterSkillDefinition == null)
            {
                MelriLor.Core.Log.Error(string.Format("Tier [{0}] Could not find skill [{1}] from [{2}]", i, skillId, monsterDescription.Identifier));
                return;
            }

            if (monsterSkillDefinition.SkillType == "ACTIVE")
            {
                // The s && test skips missing entries in ActivatedSkills before Identifier is
                // read.
                ActivatedSkillDefinition skill = ActivatedSkills.Find(s => s && s.Identifier == monsterSkillDefinition.Skill);

                if(skill)
                {
                    ActivatedSkill activatedSkill = ScriptableObject.CreateInstance(typeof(ActivatedSkill)) as ActivatedSkill;

                    // Each activated skill is a new ScriptableObject instance charged SkillCost at
                    // this slot's index. It is added only when Construct returns non-null.
                    if (activatedSkill.Construct(monster, skill, skillGemCost.SkillCost[i]) != null)
                    {
                        monster.ActivatedSkills.Skills.Add(activatedSkill);
                    }
                }
            }
            else if(monsterSkillDefinition.SkillType == "BOARD")
            {
                // Board skills are built from the shared row, not a copy, and charged the same
                // slot-indexed cost.
                MonsterBoardSkill skill = new MonsterBoardSkill().Construct(monster, monsterSkillDefinition, skillGemCost.SkillCost[i]);

                if (skill != null)
                {
                    monster.BoardSkills.Add(skill);
                }
            }
        }

        string defensiveSkillId = monsterDescription.DefensiveSkillIdentifier;
        if (!string.IsNullOrEmpty(defensiveSkillId))
        {
            DefensiveSkillDefinition skillDefinition = DefensiveSkills.Find(s => s && s.Identifier == defensiveSkillId);

            if (skillDefinition)
            {
                DefensiveSkill defensiveSkill = ScriptableObject.CreateInstance(typeof(DefensiveSkill)) as DefensiveSkill;

                // The old DefenseSkill is destroyed only after the new one constructs, so a failed
                // build leaves the existing one in place.
                if (defensiveSkill.Construct(monster, skillDefinition) != null)
                {
                    if (monster.DefenseSkill)
                    {
                        GameObject.Destroy(monster.DefenseSkill);
                    }

                    monster.DefenseSkill = defensiveSkill;
                }
            }
        }

        // Each standard power-gem identifier at position i is paired with PowerGemCost[i], so the
        // two lists line up by position.
        for (int i = 0; i < monsterDescription.StandardPowerGemIdentifiers.Count; ++i)
        {
            string skillIdentifier = monsterDescription.StandardPowerGemIdentifiers[i];

            MonsterBoardSkill skill = new MonsterBoardSkill().Construct(monster, skillIdentifier, skillGemCost.PowerGemCost[i]);

            monster.BoardSkills.Add(skill);
        }
    }
	/// <summary>
	/// Null when no artefact matches.
	/// </summary>
	public ArtefactDefinition GetArtefact(string artefactId)
	{
		return ArtefactDefinitions.Find(definition => definition.Identifier == artefactId);
	}

	/// <summary>
	/// Same search as above, but a miss is reported as false with artefact set to null.
	/// </summary>
	public bool GetArtefact(string identifier, out ArtefactDefinition artefact)
	{
		artefact = null;
		for(int i=0; i < ArtefactDefinitions.Count; ++i)
		{
			ArtefactDefinition a = ArtefactDefinitions[i];
			if(a.Identifier == identifier)
			{
				artefact = a;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Reads only the slot at the monster's current tier, even when that slot is empty.
	/// </summary>
	public MonsterSkillDefinition GetMonsterSkillDefinition(MonsterDefinition definition)
	{
		string skillId = definition.Description.SkillIdentifiers[definition.Type.Tier];

		return Skills.Find(skill => skill.Identifier == skillId);
	}

	/// <summary>
	/// Null entries in ActivatedSkills are skipped; returns null when nothing matches.
	/// </summary>
	public ActivatedSkillDefinition GetActivatedSkill(string skillId)
	{
		return ActivatedSkills.Find(skill => skill && skill.Identifier == skillId);
	}

	/// <summary>
	/// Null entries in PassiveSkills are skipped; returns null when nothing matches.
	/// </summary>
	public PassiveSkillDefinition GetPassiveSkill(string skillId)
	{
		return PassiveSkills.Find(skill => skill && skill.Identifier == skillId);
	}

	public BoardSkillDefinition GetBoardSkill(string skillId)
	{
		return BoardSkills.Find(skill => skill.Identifier == skillId);
	}

	/// <summary>
	/// Null when no reward has this identifier.
	/// </summary>
	public RewardDefinition GetReward(string rewardIdentifier)
	{
		return Rewards.Find(r=>r.RewardIdentifier == rewardIdentifier);
	}
}
}
