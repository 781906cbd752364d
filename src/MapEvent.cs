using System.Collections;
using System.Collections.Generic;
using Definitions;
using MM.Online;
using MM.Online.Models;
using MelriLor.FenbeLio;
using UnityEngine;
using MM;

/// <summary>
/// One fetched event: its definition, status, rewards keyed by battle count and an optional content
/// bundle.
/// </summary>
[System.Serializable]
public class MapEvent
{
	private EventsService m_events;
	private string m_assetBundleName;
	public MapEvent(EventsService events, RefreshEvents.Event eventData, Definitions.EventDefinition eventDefinition)
	{
		EventID = eventData.FenbeLioEvent.ID;

        Definition = eventDefinition;

        EndDate = eventData.FenbeLioEvent.EndTime;

        var data = eventData.StatusData.EventData;

        var masterLevelLockInt = 0;
        // Stays 0, meaning no lock, when the key is missing.
        data.TryGetTypedValue("master_level_lock", out masterLevelLockInt);
        MasterLevelLock = masterLevelLockInt;

		StatusData = eventData.StatusData;

		// Parse reward data
		{
			string reward;
			int battles = 0;
			IList<object> rewardList;
			// Assumes the rewards list is present; a missing key leaves it null and the foreach
			// throws.
			data.TryGetTypedValue("rewards", out rewardList);
			foreach (var rewardEntry in rewardList)
			{
				var rewardData = (IDictionary<string, object>) rewardEntry;

				rewardData.TryGetTypedValue("battles", out battles);
				// On duplicate battle counts, only the first entry is kept.
				if (m_rewards.ContainsKey(battles)) continue;

				rewardData.TryGetTypedValue("reward", out reward);

				m_rewards.Add(battles, reward);
			}
		}

        {
            string offerPricing = null;
            string offerReward = null;

            data.TryGetTypedValue("offer_pricing", out offerPricing);
            data.TryGetTypedValue("offer_reward", out offerReward);

            OfferPricing = offerPricing;
            OfferReward = offerReward;
        }

        {
			// Invalid or Unknown events never get a bundle name, so HasAssetBundle is false for
			// them.
			if (eventData.StatusData.Status != MapEventService.MapEventStatusResult.StatusType.Invalid &&
				eventData.StatusData.Status != MapEventService.MapEventStatusResult.StatusType.Unknown)
			{
				string assetBundleName = null;
				data.TryGetTypedValue("bundle", out assetBundleName);

				m_assetBundleName = assetBundleName;
			}

            m_events = events;
        }
	}

    /// <summary>
    /// Int ID of the event
    /// </summary>
    public int EventID { get; private set; }

    /// <summary>
    /// Daily or Weekly event with associated rewards
    /// </summary>
    public Definitions.EventDefinition Definition { get; private set; }

    /// <summary>
    /// Date this event ends on
    /// </summary>
    public System.DateTime EndDate { get; private set; }

    /// <summary>
    /// maxmimum master level the player must be below in order to participate
    /// 0 means no lock
    /// </summary>
    public int MasterLevelLock { get; private set; }

    /// <summary>
    /// Optional offer pricing that applies to this event
    /// </summary>
    public string OfferPricing { get; private set; }

    /// <summary>
    /// Optional offer reward that applies to this event
    /// </summary>
    public string OfferReward { get; private set; }

    /// <summary>
    /// Asset of this event
    /// </summary>
    public AssetBundle AssetBundle { get; private set; }

    /// <summary>
    /// Check if this map event uses a custom bundle
    /// </summary>
    public bool HasAssetBundle
    {
        get { return !string.IsNullOrEmpty(m_assetBundleName); }
    }

    /// <summary>
    /// Dictionary of rewards [battle count = reward]
    /// </summary>
    Dictionary<int, string> m_rewards = new Dictionary<int, string>();
    PayloadService.PayloadDefinition m_assetBundleDefinition;

    /// <summary>
    /// Are we downloading the asset bundle?
    /// </summary>
    public bool FetchingBundle { get; private set; }

    public bool IsAssetBundleCached
    {
        // False until the payload definition has been fetched once, even if the bundle is on disk.
        get { return m_assetBundleDefinition != null && Caching.IsVersionCached(m_assetBundleDefinition.URL, Hash128.Parse(m_assetBundleDefinition.Hash)); }
    }

    /// <summary>
    /// Daily or Weekly status
    /// </summary>
    public MapEventService.MapEventStatusResult.StatusData StatusData { get; private set; }

    public void UpdateStatus(MapEventService.MapEventStatusResult.StatusData status)
    {
        StatusData = status;
    }

    /// <summary>
    /// With prefetch true the bundle is only downloaded into the cache and AssetBundle stays unset.
    /// </summary>
    public IEnumerator FetchAssetBundle(bool prefetch)
    {
        // Reentrant calls return immediately, so only one download runs per event.
        if (FetchingBundle)
        {
            yield break;
        }

        FetchingBundle = true;

        // Get the named asset link
        if (m_assetBundleDefinition == null)
        {
            var result = OnlineServiceManager.Instance.GetService<PayloadService>().GetNamedPayloads(m_assetBundleName);
            yield return result.Wait();
            // On failure AssetBundle stays null, which OpenEvent reports as a download error.
            if (!result.IsSuccessful || !result.Data.Payloads.ContainsKey(m_assetBundleName))
            {
                Debug.LogError("Asset bundle url not found for map event: " + m_assetBundleName);
                FetchingBundle = false;
                yield break;
            }
            m_assetBundleDefinition = result.Data.Payloads[m_assetBundleName];
        }

        // Fetch the bundle for the event
        using (WWW request = WWW.LoadFromCacheOrDownload(m_assetBundleDefinition.URL, Hash128.Parse(m_assetBundleDefinition.Hash)))
        {
            yield return request;

            if (prefetch)
            {
                FetchingBundle = false;
                yield break;
            }

            AssetBundle = request.assetBundle;
        }

        FetchingBundle = false;
    }

    public void UnloadAssetBundle()
    {
        AssetBundle.Unload(true);
    }

    /// <summary>
    /// Get the battle reward for the specified battle count
    /// </summary>
    /// <param name="battleCount"></param>
    public RewardDefinition GetReward(int battleCount)
    {
		if (!m_rewards.ContainsKey(battleCount))
		{
			return null;
		}

        return MonstersDatabase.Instance.GetReward(m_rewards[battleCount]);
    }

    /// <summary>
    /// gets the reward the player has already qualified for - usually one before the current battle count
    /// </summary>
    public RewardDefinition GetBestQualifiedReward()
    {
        // Returns the reward with the highest battle count at or below the current count, or null if none.
        int battleCount = StatusData.BattleCount;
        int bestKey = 0;
        bool found = false;
        foreach (KeyValuePair<int, string> kvp in m_rewards)
        {
            if (kvp.Key <= battleCount && (!found || kvp.Key > bestKey))
            {
                bestKey = kvp.Key;
                found = true;
            }
        }
        return found ? GetReward(bestKey) : null;
    }

    /// <summary>
    /// gets a list of all rewards less than or equal to current battle count
    /// </summary>
    public List<RewardDefinition> GetQualifiedRewards()
    {
        int battleCount = StatusData.BattleCount;

        List<RewardDefinition> qualifiedRewards = new List<RewardDefinition>();

        // Includes every reward whose key is at or below the count, for example keys 1 and 3 at
        // count 3.
        foreach( KeyValuePair<int, string> kvp in m_rewards )
        {
            if( kvp.Key > battleCount )
            {
                continue;
            }

            RewardDefinition reward = MonstersDatabase.Instance.GetReward(kvp.Value);

            qualifiedRewards.Add( reward );
        }

		return qualifiedRewards;
    }

    /// <summary>
    /// Returns event reward for just daily. This should not have multiple rewards.
    /// </summary>
    public RewardDefinition GetDailyReward()
    {
        RewardDefinition reward = null;

        // Returns the reward of the last dictionary entry; with no rewards it returns null.
        foreach (KeyValuePair<int, string> kvp in m_rewards)
        {
            reward = MonstersDatabase.Instance.GetReward(kvp.Value);
        }

        return reward;
    }

    /// <summary>
    /// Gets all associated event rewards with the battle count required to get to each reward
    /// </summary>
    public List<KeyValuePair<int, RewardDefinition>> GetAllEventRewards()
    {
        List<KeyValuePair<int, RewardDefinition>> rewards = new List<KeyValuePair<int, RewardDefinition>>();

        foreach( KeyValuePair<int, string> kvp in m_rewards )
        {
            RewardDefinition reward = MonstersDatabase.Instance.GetReward(kvp.Value);
            rewards.Add(new KeyValuePair<int, RewardDefinition>(kvp.Key, reward));
        }

        return rewards;
    }

    /// <summary>
    /// Gets the next reward the player can qualify for based on battle count and key ordering
    /// </summary>
    public RewardDefinition GetNextQualifiableReward()
    {
        string bestReward = null;

        int currentBattleCount = StatusData.BattleCount;

        foreach( KeyValuePair<int, string> kvp in m_rewards )
        {
            if (kvp.Key > currentBattleCount)
            {
                RewardDefinition reward = MonstersDatabase.Instance.GetReward(kvp.Value);
                return reward;
            }

            bestReward = kvp.Value;
        }

        // Event is complete, return the best reward instead
        return MonstersDatabase.Instance.GetReward(bestReward);
    }
}
