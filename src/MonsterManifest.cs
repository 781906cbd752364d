/*
 * Holds the asset references for one monster: an identifier, shard and share-class icons, graphics
 * sets keyed by tier, and skill callouts keyed by skill identifier. Both lookups scan these lists
 * from the start. The tier lookup chooses a graphics set by threshold rather than by exact match.
 * The callout lookup needs an exact skill identifier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonsterManifest : Manifest
{
    /// <summary>
    /// Converts implicitly to and from string, so callers such as the monster list lookup can
    /// compare it with a plain identifier.
    /// </summary>
    public MonsterIdentifier Identifier;

    public SpriteResource ShardIcon;
    public SpriteResource ShareClassIcon;

    /// <summary>
    /// GetGraphics keeps the last qualifying entry in list order, so when several qualify, list
    /// order decides the result, not the highest Tier.
    /// </summary>
    public List<MonsterGraphics> TierGraphics = new List<MonsterGraphics>();

    public List<SkillCallout> SkillCallouts = new List<SkillCallout>();

    [Serializable]
    public class MonsterIdentifier
    {
        public string Identifier;

        public static implicit operator string(MonsterIdentifier id) { return id.Identifier; }
        /// <summary>
        /// Each conversion from a string creates a new wrapper, and the class does not override
        /// equality, so two wrappers holding equal text are still distinct objects.
        /// </summary>
        public static implicit operator MonsterIdentifier(String identifier) { return new MonsterIdentifier() { Identifier = identifier }; }
    }

    [Serializable]
    public class MonsterGraphics
    {
        /// <summary>
        /// This is the lowest monster tier at which this set applies; see GetGraphics.
        /// </summary>
        public int Tier;

        public GameObjectResource MonsterPrefab;
        public GameObjectResource MonsterCard;

        public GameObjectResource BattlePortrait;
        public GameObjectResource BattleLandscapeHolder;
        public GameObjectResource BattleBossHolder;
        public GameObjectResource BattlePortraitHolder;
        public GameObjectResource SimplePortrait;
        public SpriteResource ClassIcon;
        public SpriteResource IconForArtefact;
        public GameObjectResource GachaPortrait;
        public GameObjectResource DetailsPortrait;
        public GameObjectResource MonsterLogo;
        public GameObjectResource DropPortrait;
        public GameObjectResource SummonPortrait;
        public GameObjectResource SelectPortrait;
        public GameObjectResource MapNodePortrait;
        public GameObjectResource AvatarPortrait;
        public GameObjectResource PlayerCutout;
        public GameObjectResource EnemyCutout;
    }

    [Serializable]
    public class SkillCallout
    {
        public string SkillIdentifier;
        public GameObjectResource Callout;
    }

    /// <summary>
    /// Takes the tier from the definition's type and passes it to the tier-based lookup.
    /// </summary>
    public MonsterGraphics GetGraphics(Definitions.MonsterDefinition definition)
    {
        return GetGraphics(definition.Type.Tier);
    }

    /// <summary>
    /// Get graphics according to tier.
    /// Returns the last entry whose tier does not exceed the given tier, or null if there is none.
    /// </summary>
    public MonsterGraphics GetGraphics(int tier)
    {
        // Stays null if the list is empty or every entry's Tier is above the requested tier.
        MonsterGraphics graphics = null;

        for (int i = 0; i < TierGraphics.Count; ++i)
        {
            MonsterGraphics item = TierGraphics[i];

            // There is no early exit, so a later qualifying entry replaces an earlier one. With
            // entry tiers 1, 3 and 5 and a requested tier of 4, entries 1 and 3 qualify and 3 is
            // returned; with a requested tier of 0, none qualify and the result is null.
            if (tier >= item.Tier)
                graphics = item;
        }

        return graphics;
    }

    public GameObjectResource GetSkillCallout(string skillIdentifier)
    {
        for (int i = 0; i < SkillCallouts.Count; ++i)
        {
            SkillCallout item = SkillCallouts[i];
            // Uses ordinal string equality. The first matching entry wins, so later entries with
            // the same skill identifier are never reached.
            if (item.SkillIdentifier == skillIdentifier)
                return item.Callout;
        }

        return null;
    }
}
