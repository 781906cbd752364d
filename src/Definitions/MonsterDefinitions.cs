/*
 * Monster data model. MonsterDescription holds species data. MonsterType holds multipliers for
 * each tier, MonsterSubtype holds base stats for each level, and MonsterEvoDefinition holds
 * evolution costs. MonsterDefinition combines one of each: its damage, armour and critical are a
 * tier multiplier times a level base value, and its max health is either a value sent by the
 * server or the subtype's health times the tier and boss multipliers. Current health uses
 * int.MaxValue as a marker meaning "at max". Spawn and wave records describe monsters by
 * identifier, tier and level.
 */
using System;
using UnityEngine;
using MelriLor.Core;
using System.Collections.Generic;
using MM.Online;
using MM.Online.Models;

namespace Definitions
{
    /// <summary>
    /// MonsterDefinition reads Identifier, Name and Element from this record; Identifier also forms
    /// the localization key.
    /// </summary>
    [Serializable]
    public class MonsterDescription
    {
        public string Identifier;
        public string Name;
        public Element Element;
        public string TypeIdentifier;
        public string SubtypeIdentifier;
        public List<string> SkillIdentifiers;
        public List<string> StandardPowerGemIdentifiers;
        public string DefensiveSkillIdentifier;
        public int FamilierSlots;
        public string AudioCategory;
    }

    [Serializable]
    public class MonsterDefinition : IEquatable<MonsterDefinition>
    {
        /// <summary>
        /// description must not be null, since its fields are read here. Every skill list starts
        /// empty, so callers can add to it without checking for null.
        /// </summary>
        public MonsterDefinition(MonsterDescription description, MonsterType type, MonsterSubtype subtype, MonsterEvoDefinition evo)
        {
            Name = description.Name;
            Element = description.Element;
            Description = description;
            Type = type;
            Subtype = subtype;
            Evo = evo;
            PassiveBoostSkillDefinitions = new List<PassiveSkillDefinition>();
            PassiveSkillDefinitions = new List<PassiveSkillDefinition>();
            ActiveSkillDefinitions = new List<ActivatedSkillDefinition>();
            BoardSkillDefinitions = new List<MonsterSkillDefinition>();
            PassiveRaidSkillDefinitions = new List<PassiveSkillDefinition>();
        }

        public int Identifier { get; set; }
        public string MonsterIdentifier { get { return Description.Identifier; } }
        public string Name;
        /// <summary>
        /// The localization key is "ID_" followed by the description's identifier.
        /// </summary>
        public string LocalizedName { get { return Localization.Instance.Translate("ID_" + Description.Identifier); } }
        /// <summary>
        /// Wraps the name in a rich-text colour tag that uses the element colour as RRGGBBAA hex.
        /// </summary>
        public string LocalizedNameWithColour { get { return "<color=#" + ColorUtility.ToHtmlStringRGBA(Element.Colour) + ">" + LocalizedName + "</color>"; } }
        public Element Element;

        /// <summary>
        /// int.MaxValue marks "not set": Health then returns MaxHealth, and storing int.MaxValue
        /// reads back the same way.
        /// </summary>
        private ObfuscatedInt m_health = int.MaxValue;
        public int Health
        {
            get
            {
                var health = (int)m_health;
                return health == int.MaxValue ? this.MaxHealth : health;
            }
            set
            {
                m_health = value;
            }
        }

        public DateTime HealthLastSyncTime { get; set; }
        public DateTime HealthMaxTime { get; set; }

        public float BossHpMultiplier = 1f;

        private ObfuscatedInt m_serverMaxHealth = 0;
        /// <summary>
        /// A non-zero server value wins. Otherwise it is Subtype.Health × Type.HealthMultiplier ×
        /// BossHpMultiplier, truncated: 333.3 × 1.5 × 1 = 499.95 gives 499.
        /// </summary>
        public int MaxHealth
        {

            get
            {
                return (int)m_serverMaxHealth != 0 ? (int)m_serverMaxHealth : (int)(Subtype.Health * Type.HealthMultiplier * BossHpMultiplier);
            }
        }
        public float Damage { get { return Type.DamageMultiplier * Subtype.Damage; } }
        public float Armour { get { return Type.ArmourDamageInverseMultiplier * Subtype.Armour; } }
        public float Critical { get { return Type.CriticalChanceMultiplier * Subtype.Critical; } }

        public MonsterType Type;
        public long UncappedLevel;
        public int Exp { get; set; }
        public MonsterSubtype Subtype;
        public MonsterEvoDefinition Evo;
        public MonsterEvoDefinition Evolution { get { return Evo; } }
        /// <summary>
        /// Constant for the base tier number, 0.
        /// </summary>
        public static class Tier { public const int Base = 0; }
        public MonsterDescription Description;
        public ArtefactDefinition Artefact;
        public int SkillPreference = 1;
        public int Shards;
        public bool LevelCappedRaid;
        public bool IsRaidDefender { get; set; }
        /// <summary>
        /// Another name for IsRaidDefender.
        /// </summary>
        public bool IsDefendingVault { get { return IsRaidDefender; } }
        public bool IsRaidAttacker { get; set; }
        public int RaidAttackerOrder { get; set; }
        public int RaidDefenseOrder { get; set; }
        public bool LevelCapped { get; set; }

        public DateTime TrainingFinishTime;
        public Player.Type Player;
        public bool BossMonster;

        public List<ActivatedSkillDefinition> ActiveSkillDefinitions;
        public List<PassiveSkillDefinition> PassiveBoostSkillDefinitions;
        public List<PassiveSkillDefinition> PassiveSkillDefinitions;
        public List<MonsterSkillDefinition> BoardSkillDefinitions;
        public List<PassiveSkillDefinition> PassiveRaidSkillDefinitions;

        public HelperType HelperType { get; set; }

        /// <summary>
        /// NonSerialized keeps this field out of serialization.
        /// </summary>
        [NonSerialized]
        public MonsterManifest Payload;

        /// <summary>
        /// Health goes through its getter, so the int.MaxValue marker is sent as MaxHealth; Level
        /// comes from the subtype, and Tier and Type from the type.
        /// </summary>
        public ServerMonster ToServerMonster()
        {
            return new ServerMonster()
            {
                Id = Identifier,
                Exp = Exp,
                Health = Health,
                Level = Subtype.Level,
                Tier = Type.Tier,
                Type = Type.Type,
            };
        }

        /// <summary>
        /// Passing 0 makes MaxHealth go back to the computed value.
        /// </summary>
        public void OverwriteMaxHealthFromServer(int maxHealth)
        {
            m_serverMaxHealth = maxHealth;
        }


        /// <summary>
        /// Compares only the species identifier, so the same species at another tier or level
        /// counts as equal; IsSameDefinition also compares tier and level.
        /// </summary>
        public bool Equals(MonsterDefinition other)
        {
            if (other == null)
            {
                return false;
            }
            return MonsterIdentifier == other.MonsterIdentifier;
        }

        /// <summary>
        /// Collects the Overrides value of each active skill, then removes every skill whose
        /// Identifier was named. Example: if B overrides A, A is dropped and B stays. Overrides
        /// must not be null, since Trim is called on it; whitespace-only values count as none.
        /// </summary>
        public void CleanUpActiveSkills()
        {
            List<string> toRemove = new List<string>();
            for (int i = 0; i < ActiveSkillDefinitions.Count; ++i)
            {
                var temp = ActiveSkillDefinitions[i];
                if (!string.IsNullOrEmpty(temp.Overrides.Trim()))
                {
                    toRemove.Add(temp.Overrides);
                }
            }

            ActiveSkillDefinitions.RemoveAll((ActivatedSkillDefinition skill) => { return toRemove.Contains(skill.Identifier); });
        }

        public override string ToString()
        {
            return string.Format("[{0}, Level: {1}, XP: {2}]", LocalizedName, Subtype.Level, Exp);
        }

        /// <summary>
        /// other must not be null; true only when species, tier and level all match.
        /// </summary>
        public bool IsSameDefinition(MonsterDefinition other)
        {
            return other.MonsterIdentifier == MonsterIdentifier && other.Type.Tier == Type.Tier && other.Subtype.Level == Subtype.Level;
        }
    }

    [Serializable]
    public class MonsterType
    {
        public string Type;
        public int Tier;
        public int Shards;
        public float DamageMultiplier;
        public float CriticalChanceMultiplier;
        public float HealthMultiplier;
        public float ArmourDamageInverseMultiplier;
    }

    [Serializable]
    public class MonsterSubtype
    {
        public string Subtype;
        public int Level;
        public float Damage;
        public float Critical;
        public float Health;
        public float Armour;
        public float HealthRechargePerSecond;
        public float HealthRechargeDelay;
    }

    [Serializable]
    public class MonsterEvoDefinition
    {
        public int Tier;
        public int ShardCount;
        public int Cost;
        public int Time;
        public float Skip;

        /// <summary>
        /// Uses at least one unit of time, multiplies by Skip and rounds up: timeLeft 0.2 with Skip
        /// 2.5 gives 1 × 2.5 = 2.5, so 3; timeLeft 10 with Skip 0.5 gives 5.
        /// </summary>
        public int CalculateSkipCost(double timeLeft)
        {
            return Mathf.CeilToInt(Mathf.Max(1, (float)timeLeft) * Skip);
        }
    }

    [Serializable]
    public class MonsterXPValue
    {
        public string Identifier;
        public int Level;
        public int XPValue;
    }
    
    [Serializable]
    public class MonsterLeveling
    {
        public string Identifier;
        public int Level;
        public int XPRequired;
    }

    [Serializable]
    public class MonsterSpawnDefinition
    {
        public string Identifier;
        public int Tier;
        public int Level;
        public int PreferredSkill;
        public string ArtefactId;
        /// <summary>
        /// Defaults to 1, the same as MonsterDefinition.BossHpMultiplier.
        /// </summary>
        public float BossHpMultiplier = 1f;
    }

    [Serializable]
    public class MonsterWaveDefinition
    {
        public List<MonsterSpawnDefinition> Monsters = new List<MonsterSpawnDefinition>();
    }
}
