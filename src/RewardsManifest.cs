/*
 * Maps each currency to its icons and name key and turns RewardDefinitions into display rewards.
 * GetRewardSprites expands one definition into Reward entries: one per currency with a positive
 * amount, plus a per-monster shard entry and an artefact entry. GetAllRewards runs it for each
 * definition, and AddRewards merges entries of the same kind across definitions by summing Value.
 * Load retains each configured icon in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Definitions;
using UnityEngine;

[CreateAssetMenu(menuName = "Manifests/Rewards")]
public class RewardsManifest : Manifest
{
    /// <summary>
    /// CurrencyManifest.Type is a serialized field, and Unity stores enum fields by numeric value,
    /// so inserting a member shifts the meaning of saved entries; add new members at the end.
    /// </summary>
    public enum CurrencyType
    {
        PremiumCurrency,
        SoftCurrency,
        SocialCurrency,
        AllianceCurrency,
        AllianceMaterial,
        FactionKeysRed,
        FactionKeysGreen,
        FactionKeysBlue,
        FactionKeysYellow,
        FactionKeysPurple,
        PotionsHealth,
        PotionsBoost,
        PotionsXP,
        MonsterShardRed,
        MonsterShardBlue,
        MonsterShardGreen,
        MonsterShardYellow,
        MonsterShardPurple,
        MonsterShardRandom,
        Artefact,
    }

    [Serializable]
    public class CurrencyManifest
    {
        public CurrencyType Type;
        public SpriteResource Icon;
        /// <summary>
        /// Optional; GetCurrencyByIdentifier falls back to Icon when it is missing.
        /// </summary>
        public SpriteResource IconLarge;	
        public string NameIdentifier;
    }

    /// <summary>
    /// Value type: AddRewards can only change totals in place because RewardItem is a class holding
    /// Reward as a field.
    /// </summary>
    public struct Reward
    {
        public CurrencyType Currency;
        public SpriteResource SpriteResource;
        public int Value;
        public string Name;
    }

    public class RewardItem
    {
        public Reward Reward;
        public string MonsterID;
        public string ArtefactID;
    }

    public List<CurrencyManifest> Resources;

    /// <summary>
    /// Short server keys for currencies; MonsterShardRandom and Artefact have no key.
    /// </summary>
    private static Dictionary<string, RewardsManifest.CurrencyType> s_CurrencyKeyType = new Dictionary<string, RewardsManifest.CurrencyType>()
    {
        {"pc", RewardsManifest.CurrencyType.PremiumCurrency},
        {"sf", RewardsManifest.CurrencyType.SoftCurrency},
        {"sc", RewardsManifest.CurrencyType.SocialCurrency},
        {"ac", RewardsManifest.CurrencyType.AllianceCurrency},
        {"am", RewardsManifest.CurrencyType.AllianceMaterial},
        {"fkr", RewardsManifest.CurrencyType.FactionKeysRed},
        {"fkg", RewardsManifest.CurrencyType.FactionKeysGreen},
        {"fkb", RewardsManifest.CurrencyType.FactionKeysBlue},
        {"fkl", RewardsManifest.CurrencyType.FactionKeysYellow},
        {"fkd", RewardsManifest.CurrencyType.FactionKeysPurple},
        {"hp", RewardsManifest.CurrencyType.PotionsHealth},
        {"sp", RewardsManifest.CurrencyType.PotionsBoost},
        {"xp", RewardsManifest.CurrencyType.PotionsXP},
        {"msr", RewardsManifest.CurrencyType.MonsterShardRed},
        {"msb", RewardsManifest.CurrencyType.MonsterShardBlue},
        {"msg", RewardsManifest.CurrencyType.MonsterShardGreen},
        {"msl", RewardsManifest.CurrencyType.MonsterShardYellow},
        {"msd", RewardsManifest.CurrencyType.MonsterShardPurple},
    };

    public static CurrencyType GetCurrencyTypeByKey(string key)
    {
        // The dictionary indexer throws KeyNotFoundException for an unknown key and
        // ArgumentNullException for null.
        return s_CurrencyKeyType[key];
    }

    public IEnumerator Load()
    {
        // Icons are retained one after another, each awaited before the next; null icons are
        // skipped.
        for (int i = 0; i < Resources.Count; i++)
        {
            if (Resources[i].Icon != null)
            {
                yield return Resources[i].Icon.Retain();
            }

            if (Resources[i].IconLarge != null)
            {
                yield return Resources[i].IconLarge.Retain();
            }
        }		
    }

    public string GetCurrencyName(CurrencyType type)
    {
        // If several entries share a type, the first one wins; a missing type gives an empty name.
        CurrencyManifest manifest = Resources.Find(r => r.Type == type);
        if (manifest != null)
        {
            return manifest.NameIdentifier;
        }

        return string.Empty;
    }

    public SpriteResource GetCurrencyByIdentifier(CurrencyType type, bool large = false)
    {
        CurrencyManifest manifest = Resources.Find(r => r.Type== type);
        if (manifest != null)
        {
            // The large icon is used only when it is asked for and configured; otherwise Icon is
            // returned, which may itself be null.
            return large && manifest.IconLarge != null ? manifest.IconLarge : manifest.Icon;
        }

        return null;
    }

    /// <summary>
    /// Appends to rewards without clearing it, in the order of the calls below; currencies with
    /// zero or negative amounts add nothing.
    /// </summary>
    public void GetRewardSprites(RewardDefinition rewardDefinition, ref List<Reward> rewards, bool large = false)
    {
        GetReward(RewardsManifest.CurrencyType.PremiumCurrency, rewardDefinition.PremiumCurrency, ref rewards, large);
        GetReward(RewardsManifest.CurrencyType.SoftCurrency, rewardDefinition.SoftCurrency, ref rewards, large);
        GetReward(RewardsManifest.CurrencyType.SocialCurrency, rewardDefinition.SocialCurrency, ref rewards, large);
        GetReward(RewardsManifest.CurrencyType.AllianceMaterial, rewardDefinition.AllianceMaterial, ref rewards, large);
        GetReward(RewardsManifest.CurrencyType.AllianceCurrency, rewardDefinition.AllianceCurrency, ref rewards, large);

        GetReward(RewardsManifest.CurrencyType.FactionKeysRed, rewardDefinition.FactionKeysRed, ref rewards, large);
        GetReward(RewardsManifest.CurrencyType.FactionKeysBlue, rewardDefinition.FactionKeysBlue, ref rewards, large);
        GetReward(RewardsManifest.CurrencyType.FactionKeysGreen, rewardDefinition.FactionKeysGreen, ref rewards, large);
        // The definition's Light and Dark key counts map to the yellow and purple key currencies,
        // matching the element-to-shard colours below.
        GetReward(RewardsManifest.CurrencyType.FactionKeysYellow, rewardDefinition.FactionKeysLight, ref rewards, large);
        GetReward(RewardsManifest.CurrencyType.FactionKeysPurple, rewardDefinition.FactionKeysDark, ref rewards, large);

        GetReward(RewardsManifest.CurrencyType.PotionsHealth, rewardDefinition.PotionsHealth, ref rewards, large);
        GetReward(RewardsManifest.CurrencyType.PotionsBoost, rewardDefinition.PotionsBoost, ref rewards, large);
        GetReward(RewardsManifest.CurrencyType.PotionsXP, rewardDefinition.PotionsXP, ref rewards, large);
        GetReward(RewardsManifest.CurrencyType.MonsterShardRandom, rewardDefinition.MonsterRandomShards, ref rewards, large);

        // A shard reward needs both a monster identifier and a positive shard count.
        if (!string.IsNullOrEmpty(rewardDefinition.MonsterIdentifier) && rewardDefinition.MonsterShards > 0)
        {
            Reward rewardMonsterShard = new Reward();
            MonsterDescription description;
            // If the monster is not found or its element matches none of the branches, Currency
            // keeps its default, PremiumCurrency, and the name below is looked up for that.
            if (MonstersDatabase.Instance.GetMonster(rewardDefinition.MonsterIdentifier, out description))
            {
                if (description.Element.Identifier == Element.Type.Fire)
                {
                    rewardMonsterShard.Currency = RewardsManifest.CurrencyType.MonsterShardRed;
                }
                else if (description.Element.Identifier == Element.Type.Water)
                {
                    rewardMonsterShard.Currency = RewardsManifest.CurrencyType.MonsterShardBlue;
                }
                else if (description.Element.Identifier == Element.Type.Earth)
                {
                    rewardMonsterShard.Currency = RewardsManifest.CurrencyType.MonsterShardGreen;
                }
                else if (description.Element.Identifier == Element.Type.Light)
                {
                    rewardMonsterShard.Currency = RewardsManifest.CurrencyType.MonsterShardYellow;
                }
                else if (description.Element.Identifier == Element.Type.Dark)
                {
                    rewardMonsterShard.Currency = RewardsManifest.CurrencyType.MonsterShardPurple;
                }
            }

            // The sprite is the monster's own shard icon rather than a manifest entry, so each
            // monster gets a distinct sprite; AddRewards merges shards on that sprite.
            rewardMonsterShard.SpriteResource = GameManifest.Instance.Monsters.GetMonster(rewardDefinition.MonsterIdentifier).ShardIcon;
            rewardMonsterShard.Value = rewardDefinition.MonsterShards;
            rewardMonsterShard.Name = GetCurrencyName(rewardMonsterShard.Currency);
            rewards.Add(rewardMonsterShard);
        }

        // An artefact entry carries its identifier in Name, a Value of 1 and no sprite.
        if( !string.IsNullOrEmpty( rewardDefinition.ArtefactIdentifier ))
        {
            Reward rewardArtefact = new Reward();
            rewardArtefact.Currency = CurrencyType.Artefact;
            rewardArtefact.Name = rewardDefinition.ArtefactIdentifier;
            rewardArtefact.Value = 1;

            rewards.Add( rewardArtefact );
        }
    }    

    private void GetReward(CurrencyType type, int count, ref List<Reward> rewards, bool large = false)
    {
        if (count > 0)
        {
            rewards.Add(new Reward { Currency = type, SpriteResource = GetCurrencyByIdentifier(type, large), Value = count, Name = GetCurrencyName(type) });
        }
    }

    /// <summary>
    /// Merges into collection by kind: element shards by sprite, artefacts by name and everything
    /// else by currency. Example: two definitions with 50 SoftCurrency each give one item of 100,
    /// and the same artefact twice gives one item of 2.
    /// </summary>
    private void AddRewards(List<RewardItem> collection, List<Reward> rewards, RewardDefinition definition)
    {
        foreach (Reward reward in rewards) 
        {
            if(reward.Currency == RewardsManifest.CurrencyType.MonsterShardRed 
                || reward.Currency == RewardsManifest.CurrencyType.MonsterShardBlue
                || reward.Currency == RewardsManifest.CurrencyType.MonsterShardGreen
                || reward.Currency == RewardsManifest.CurrencyType.MonsterShardYellow
                || reward.Currency == RewardsManifest.CurrencyType.MonsterShardPurple)
            {
                // For monster shards use the sprite resource to combine rewards.
                // Special handling for shards as we need MonsterID to load sprites.
                RewardItem rewardItem = collection.Find(x => x.Reward.SpriteResource == reward.SpriteResource);
                if (rewardItem == null)
                {
                    // MonsterID and ArtefactID come from the definition that first added the item;
                    // later matches only add to its Value.
                    collection.Add(new RewardItem { Reward = reward, MonsterID = definition.MonsterIdentifier } );
                }
                else
                {
                    // Edits the stored struct in place, because Reward is a field of the
                    // RewardItem class and not a copy.
                    rewardItem.Reward.Value += reward.Value;
                }
            }
            else if (reward.Currency == RewardsManifest.CurrencyType.Artefact )
            {
                // For artefacts use the name to combine rewards.
                // Special handling for artefacts as we need the artefact ID to display the correct sprites.
                RewardItem rewardItem = collection.Find( x => x.Reward.Name == reward.Name );
                if( rewardItem == null )
                {
                    collection.Add(new RewardItem { Reward = reward, ArtefactID = definition.ArtefactIdentifier } );
                }
                else
                {
                    rewardItem.Reward.Value += reward.Value;
                }
            }
            else
            {
                // MonsterShardRandom also falls here, so random shards from all definitions sum
                // into one item.
                RewardItem rewardItem = collection.Find(x => x.Reward.Currency == reward.Currency);
                if (rewardItem == null)
                {
                    collection.Add(new RewardItem { Reward = reward });
                }
                else
                {
                    rewardItem.Reward.Value += reward.Value;
                }
            }
        }
    }

    /// <summary>
    /// Appends to allRewards and merges with any items already there; null definitions are skipped.
    /// </summary>
    public void GetAllRewards(List<RewardDefinition> rewardDefinitions, List<RewardItem> allRewards, bool large = false)
    {
        for (int i = 0; i < rewardDefinitions.Count; i++)
        {
            RewardDefinition rewardBracket = rewardDefinitions[i];
            if (rewardBracket == null)
            {
                continue;
            }

            List<Reward> rewardsSprites = new List<Reward>();
            // Entries are built through the game-wide rewards manifest, but merged by this
            // instance.
            GameManifest.Instance.Rewards.GetRewardSprites(rewardBracket, ref rewardsSprites, large);

            AddRewards(allRewards, rewardsSprites, rewardBracket);
        }
    }
}
