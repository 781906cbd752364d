/*
 * Builds the post-game reward tiles from the battle's rewards and sets aside monster shard rewards
 * for a popup. OnEnable expands each reward definition into display rewards, merges duplicates
 * through AddRewards, and fills the fixed tile list in order. UniqueRewards, capped at the tile
 * count, tells PostGamePopulator how many tiles the animator should show. The shard list is read
 * one entry at a time through GetMonsterShardReward and shrunk with RemoveShardReward as each
 * popup closes.
 */
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using Core = MelriLor.Core;

public class PostGameRewardPopulator : MonoBehaviour
{
    [SerializeField]
    private List<PostGameReward> m_postGameRewards = null;
    
    BattleResults m_results = null;
    
    /// <summary>
    /// Gets a value indicating whether this <see cref="PostGameRewardPopulator" /> has shard rewards.
    /// </summary>
    /// <value><c>true</c> if has shard rewards; otherwise, <c>false</c>.</value>
    public bool HasShardRewards
    {
        get
        {
            return m_shardRewards.Count > 0;
        }
    }
    
    /// <summary>
    /// Shard rewards waiting for a popup; index 0 is always the one shown next.
    /// </summary>
    List<PostGameRewardShards> m_shardRewards = new List<PostGameRewardShards>();
    
    public int UniqueRewards { get; private set; }

    public bool SoftCurrencyOnly { get; private set; }

    /// <summary>
    /// Adds the rewards without duplicating items.
    /// </summary>
    /// <param name="collection">Collection.</param>
    /// <param name="rewards">Rewards.</param>
    private void AddRewards(List<RewardsManifest.Reward> collection, List<RewardsManifest.Reward> rewards)
    {
       // Alliance currency rewards are dropped entirely when that currency is not to be shown.
       bool hideAllianceCurrency = !NUF.ShowAllianceCurrency();

       for (int i = 0; i < rewards.Count; i++) 
       {	
            RewardsManifest.Reward reward = rewards[i];

            if (hideAllianceCurrency && reward.Currency == RewardsManifest.CurrencyType.AllianceCurrency)
            {
                continue;
            }

            // The five shard colours are merged by sprite, artefacts by name and every other
            // currency by type. For example, gold 100 then gold 50 leaves one gold entry of 150,
            // while two artefacts with different names stay as two entries.
            if (reward.Currency == RewardsManifest.CurrencyType.MonsterShardRed || reward.Currency == RewardsManifest.CurrencyType.MonsterShardBlue || 
                reward.Currency == RewardsManifest.CurrencyType.MonsterShardGreen || reward.Currency == RewardsManifest.CurrencyType.MonsterShardYellow || reward.Currency == RewardsManifest.CurrencyType.MonsterShardPurple)
            {
                int index = collection.FindIndex(x => x.SpriteResource == reward.SpriteResource);
                    
                if (index == -1)
                {
                    collection.Add(reward);
                }
                else
                {
                    // it already exists...
                    RewardsManifest.Reward existing = collection[index];
                    // The entry is read, changed and stored back into the list, so the sum reaches
                    // the list even if Reward is a value type.
                    existing.Value += reward.Value;
                    collection[index] = existing;
                }
            }
            else if (reward.Currency == RewardsManifest.CurrencyType.Artefact)
            {
                int index = collection.FindIndex(x => x.Name == reward.Name);
                    
                if (index == -1)
                {
                    collection.Add(reward);
                }
                else
                {
                    // it already exists...
                    RewardsManifest.Reward existing = collection[index];
                    existing.Value += reward.Value;
                    collection[index] = existing;
                }
            }
            else 
            {
                int index = collection.FindIndex(x => x.Currency == reward.Currency);
                
                if (index == -1)
                {
                    collection.Add(reward);
                }
                else
                {
                    // it already exists...
                    RewardsManifest.Reward existing = collection[index];
                    existing.Value += reward.Value;
                    collection[index] = existing;
                }
            }
	    }
    }

    private void OnEnable()
    {
        m_results = Core.Singleton<BattleResults>.Instance;

        // With no rewards nothing is built, and the tiles are left as they were.
        if (m_results.Rewards == null)
        {
            return;
        }

        List<Definitions.RewardDefinition> rewards = m_results.Rewards;
        List<RewardsManifest.Reward> collection = new List<RewardsManifest.Reward>();

        for (int i = 0; i < rewards.Count; i++) 
        {
            Definitions.RewardDefinition reward = rewards[i];

            if (reward == null)
            {
                continue;
            }

            // Shard rewards are recorded for the popup and still go through the normal tile path
            // below.
            FilterForMonsterShards(reward);

            List<RewardsManifest.Reward> result = new List<RewardsManifest.Reward>();

            GameManifest.Instance.Rewards.GetRewardSprites(reward, ref result, false);

            AddRewards(collection, result);
        }

        // Counts merged entries, so this can be lower than the number of reward definitions.
        UniqueRewards = collection.Count;

        // For example, 7 merged rewards and 5 tiles give a warning and UniqueRewards 5, and only
        // the first 5 entries are shown.
        if (UniqueRewards > m_postGameRewards.Count)
        {
            Log.Warning("Too many rewards! Cannot show all in post game");
            UniqueRewards = m_postGameRewards.Count;
        }

        for (int i = 0; i < collection.Count; i++)
        {
            RewardsManifest.Reward reward = collection[i];
            Log.Debug(reward.ToString());

            if (i < m_postGameRewards.Count)
            {
                PostGameReward postGameReward = m_postGameRewards[i];

                postGameReward.Populate(reward);
            }
        }
    }
    /// <summary>
    /// Gets the monster shard reward for popup display.
    /// </summary>
    /// <returns>The monster shard reward.</returns>
    public PostGameRewardShards GetMonsterShardReward()
    {
        if (HasShardRewards)
        {
            return m_shardRewards[0];
        }
        return null;
    }
    /// <summary>
    /// Gets the post game reward at a specific index
    /// </summary>
    /// <returns>The reward.</returns>
    /// <param name="index">Index.</param>
    private PostGameReward GetReward(int index)
    {
        // Indexes out of range return null instead of throwing.
        if (index >= 0 && index < m_postGameRewards.Count)
        {
            return m_postGameRewards[index];
        }
        return null;
    }
    /// <summary>
    /// Removes a monster shard reward.
    /// </summary>
    /// <param name="reward">Reward.</param>
    public void RemoveShardReward(PostGameRewardShards reward)
    {
        m_shardRewards.Remove(reward);
    }
    /// <summary>
    /// Filters monster shard rewards from general rewards for a mission.
    /// </summary>
    /// <param name="reward">Reward.</param>
    private void FilterForMonsterShards(Definitions.RewardDefinition reward)
    {
        // A definition becomes a popup entry only if it has a positive shard count and its monster
        // is owned by the player with a Tier above 0.
        if (reward.MonsterShards > 0)
        {
            Log.Debug("MD | PostGameRewardPopulator - FilterForMonsterShards() reward.MonsterIdentifier:{0}", reward.MonsterIdentifier);
            PlayerStateMonsters monsters = Core.Singleton<PlayerState>.Instance.Monsters;
            Definitions.MonsterDefinition monster = monsters.Find(x => x.MonsterIdentifier == reward.MonsterIdentifier);
            if (monster != null && monster.Type.Tier > 0)
            {
                PostGameRewardShards monsterReward = new PostGameRewardShards();
                monsterReward.ShardAmount = reward.MonsterShards;
                monsterReward.Monster = monster;
                m_shardRewards.Add(monsterReward);
            }
        }
    }
}

/// <summary>
/// Holder class for rewards that need to be handled separately.
/// </summary>
public class PostGameRewardShards
{
    /// <summary>
    /// A monster from the player's collection and the shards it earned, passed to the evolution
    /// popup.
    /// </summary>
    public Definitions.MonsterDefinition Monster { get; set; }
    public int ShardAmount { get; set; }
}
/// <summary>
/// Reward total.
/// </summary>
public class RewardTotal
{
    /// <summary>
    /// A plain pair of currency type and amount, with a readable ToString.
    /// </summary>
    public RewardTotal(RewardsManifest.CurrencyType type, int amount)
    {
        Type = type;
        Amount = amount;
    }

    #region Properties
    public RewardsManifest.CurrencyType Type { get; set; }
    public int Amount { get; set; }
    #endregion

    public override string ToString()
    {
        return string.Format("[RewardTotal: Type={0}, Amount={1}]", Type, Amount);
    }
}
