/*
 * Keeps asset downloads ahead of the player by asking ResourceObjectsManager to prefetch the art
 * that will be needed soon. Map node changes, city changes and login each trigger
 * UpdatePrefetching, which gathers owned monsters, the mercenary pool, the active city's nodes
 * just ahead of progress, gacha monsters, event cities and the next city. Requests are kept in a
 * dictionary keyed by prefetch key. Unless a caller bypasses it, m_inFlightRequestCount caps how
 * many unfinished requests are started. A half-second polling coroutine recounts the unfinished
 * requests and reruns UpdatePrefetching once room opens under that cap.
 */
using MM;
using MM.Online;
using MelriLor.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResourceObjectPrefetcher : Singleton<ResourceObjectPrefetcher> 
{
	/// <summary>
	/// On a local-area network (Wi-Fi or cable) the player looks 25 nodes ahead by default; on
	/// carrier data or with no connection, 5.
	/// </summary>
	public int NodesToPrefetch
	{
		get
		{
			return (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)? m_maxNodesToSeekAheadStandard : m_maxNodesToSeekAhead3G;
		}
	}

	/// <summary>
	/// The polling coroutine runs for as long as this component is alive; the event handlers supply
	/// the first requests.
	/// </summary>
	void Start()
	{
		// Hook up events
		PlayerStateMapBase.MapNodeUpdated += OnMapNodeUpdated;
		PlayerStateMapBase.MapCityUpdated += OnMapCityUpdated;
		PlayerService.PlayerLoggedIn += OnPlayerLoggedIn;

		// Co-routine(s)
		StartCoroutine(RefreshPrefetches());
	}

	private IEnumerator RefreshPrefetches()
	{			
		// Polls every 0.5 s but does real work only when a request was started or was still
		// unfinished at the last poll.
		while (true) 
		{
			yield return new WaitForSeconds (0.5f);

			if( m_prefetchesInFlight )
			{
				m_prefetchesInFlight = false;

				// The count is rebuilt from scratch on every poll because finished requests are
				// not removed from the dictionary.
				var oldInFlightCount = m_inFlightRequestCount;
				m_inFlightRequestCount = 0;

				// Update advances each request, and any request not yet prefetched keeps polling
				// on and counts against the cap.
				foreach( var request in m_inFlightRequests.Values )
				{
					if( request != null )
					{
						request.Update();

						if( !request.IsPrefetched )
						{
							m_prefetchesInFlight = true;
							++m_inFlightRequestCount;
						}
					}
				}

				// Reruns only when the cap had been reached, since that is when UpdatePrefetching
				// may have skipped work. With a cap of 2, going from 2 to 1 unfinished triggers
				// it, but going from 1 to 0 does not.
				if( oldInFlightCount >= m_maxInFlightRequests &&
					m_inFlightRequestCount < m_maxInFlightRequests )
				{
					UpdatePrefetching();
				}
			}			
		}
	}

	private void OnMapNodeUpdated( MapNode node )
	{
		UpdatePrefetching ();
	}

	private void OnMapCityUpdated( MapCity city )
	{
		UpdatePrefetching ();
	}

	private void OnPlayerLoggedIn( PlayerState state )
	{
		UpdatePrefetching();
	}

	/// <summary>
	/// Every call below passes ignoreInternalCount false, so they share the cap in this order:
	/// owned monsters, mercenaries, the active city, gacha, events, then the next city. Once the
	/// cap is full, later items get nothing until the next poll reruns this method.
	/// </summary>
	private void UpdatePrefetching()
	{
		MM.Log.DebugYellow("UpdatePrefetching");

		// We're not logged in, or can't do any prefetching.
		if(Singleton<PlayerState>.Instance == null || 
			Singleton<PlayerState>.Instance.Map == null || 
			Singleton<PlayerState>.Instance.Map.City == null ||
			MonsterFactory.IsLoaded == false )
		{
			// GetPlayerCurrentNode reads Map.City, so this guard is needed before that call.
			return;
		}

		int maxNodeToFetch = NodesToPrefetch;
		int nodeCount = GetPlayerCurrentNode();
		// If the first locked node is 12, the current node is 11; with the Wi-Fi setting of 25,
		// nodes numbered up to 36 are prefetched.
		int nextNodeCount = nodeCount + maxNodeToFetch;

		if( Singleton<PlayerState>.Instance != null )
		{
			if( Singleton<PlayerState>.Instance.Monsters != null ) 
			{
				for (int i = 0; i < Singleton<PlayerState>.Instance.Monsters.Count; ++i) 
				{
					PrefetchMonster(Singleton<PlayerState>.Instance.Monsters[i].Payload, false);
				}
			}

			if (Singleton<PlayerState>.Instance.Levelling != null)
			{
				int masterLevel = (int)Singleton<PlayerState>.Instance.Levelling.MasterLevel;
				// A master level of 0 is raised to 1 before the mercenary pool is looked up.
				if( masterLevel == 0 )
				{
					masterLevel = 1;
				}

				var monsterPool = MercenaryUnlockDatabase.Instance.GetAvailableMonsterPool (masterLevel);
				foreach( var kvp in monsterPool )
				{
					MonsterManifest monster = MonsterFactory.GetMonsterPayload (kvp.MercenaryUnlock);
					if( monster)
					{
						MM.Log.DebugYellow ("Prefetching Mercenary {0}", kvp.MercenaryUnlock);
						PrefetchMonster (monster, false);
					}
				}
			}

			if( Singleton<PlayerState>.Instance.ActiveMap != null && 
				Singleton<PlayerState>.Instance.ActiveMap.City != null )
			{
				PrefetchCity(Singleton<PlayerState>.Instance.ActiveMap.City.Definition, nextNodeCount, false);
			}

			if (Singleton<PlayerState>.Instance.Gacha != null && Singleton<PlayerState>.Instance.Gacha.Monsters != null) 
			{
				for (int i = 0; i < Singleton<PlayerState>.Instance.Gacha.Monsters.Count; ++i)
				{
					PrefetchMonster (MonsterFactory.GetMonsterPayload(Singleton<PlayerState>.Instance.Gacha.Monsters[i].Monster.Identifier), false);
				}
			}

			EventsService eventService = Singleton<EventsService>.Instance;
			if( eventService != null && eventService.CurrentEvents != null )
			{
				foreach (var area in eventService.CurrentEvents)
				{
					// Event cities use the bare look-ahead distance, so only nodes numbered up to
					// NodesToPrefetch are fetched.
					PrefetchCity(area.Definition.CityDefinition, NodesToPrefetch, false);
				}
			}

			// This checks ActiveMap and ActiveMap.City before reading NextCity.
			if( Singleton<PlayerState>.Instance.ActiveMap != null && 
				Singleton<PlayerState>.Instance.ActiveMap.City != null &&
				Singleton<PlayerState>.Instance.ActiveMap.City.NextCity != null)
			{
				Definitions.MapAreaDefinition nextCity = Singleton<PlayerState>.Instance.ActiveMap.City.NextCity;
				PrefetchCity(nextCity, nextNodeCount, false);
			}
		}
	}

	/// <summary>
	/// Cancels and forgets every request. The counters are left as they are; if polling is active,
	/// the next poll recounts them from the now-empty dictionary.
	/// </summary>
	public void Reset()
	{
		foreach (var request in m_inFlightRequests.Values)
		{
			if (request != null)
			{
				request.Clear ();
			}
		}

		m_inFlightRequests.Clear ();
	}

	/// <summary>
	/// By default this public entry bypasses the cap. Nothing is fetched unless the city's first
	/// node lies within the limit, or the limit is 0.
	/// </summary>
	public void PrefetchCity(Definitions.MapAreaDefinition city, int maxNodeToFetch, bool ignoreInternalCount = true )
	{
		MapCityResource cityResource = GameManifest.Instance.Cities.GetCityResource (city);

		// The city asset is requested at priority 0.8, above the 0.2 used for monster and
		// background art.
		if( city.Zones.Count > 0 && city.Zones[0].Nodes.Count > 0 )
		{
			if( city.Zones[0].Nodes[0].Number <= maxNodeToFetch || maxNodeToFetch == 0 )
			{
				PrefetchCityAssets( cityResource, ignoreInternalCount );

				for(int j = 0; j < city.Zones.Count; ++j )
				{
					for(int i = 0; i < city.Zones[j].Nodes.Count; ++i )
					{
						// The scan of a zone stops at its first node beyond the limit, so any
						// later node in that zone is skipped even if its number is lower.
						if( city.Zones[j].Nodes[i].Number > maxNodeToFetch )
						{
							break;
						}
						Definitions.MapNodeDefinition nodeDef = city.Zones[j].Nodes[i];
						PrefetchCityNode(nodeDef, ignoreInternalCount);
					}
				}
			}
		}
	}

	/// <summary>
	/// Requests seven images for each graphics tier. The set holds each distinct non-null request
	/// once, and a null monster gives an empty set.
	/// </summary>
	public HashSet<ResourceObjectPrefetchRequest> PrefetchMonster(MonsterManifest monster, bool ignoreInternalCount = true)
	{
		var ret = new HashSet<ResourceObjectPrefetchRequest>();

		if( monster == null )
		{
			return ret;
		}

		for(int i = 0; i < monster.TierGraphics.Count; ++i )
		{
			MonsterManifest.MonsterGraphics monsterGraphicsDef = monster.TierGraphics[i];

			AddIfNotNull(ret, PrefetchResourceInternal(monsterGraphicsDef.GachaPortrait, false, 0.2f, ignoreInternalCount));
			AddIfNotNull(ret, PrefetchResourceInternal(monsterGraphicsDef.DetailsPortrait, false, 0.2f, ignoreInternalCount));
			AddIfNotNull(ret, PrefetchResourceInternal(monsterGraphicsDef.AvatarPortrait, false, 0.2f, ignoreInternalCount));
			AddIfNotNull(ret, PrefetchResourceInternal(monsterGraphicsDef.BattlePortrait, false, 0.2f, ignoreInternalCount));
			AddIfNotNull(ret, PrefetchResourceInternal(monsterGraphicsDef.SimplePortrait, false, 0.2f, ignoreInternalCount));

			AddIfNotNull(ret, PrefetchResourceInternal(monsterGraphicsDef.PlayerCutout, false, 0.2f, ignoreInternalCount));
			AddIfNotNull(ret, PrefetchResourceInternal(monsterGraphicsDef.EnemyCutout, false, 0.2f, ignoreInternalCount));
		}

		return ret;
	}

	/// <summary>
	/// Public callers bypass the cap by default, unlike the internal calls made from
	/// UpdatePrefetching.
	/// </summary>
	public ResourceObjectPrefetchRequest PrefetchResource(ResourceObject resource, bool alwaysRetain = false, float priority = 0.2f)
	{
		return PrefetchResourceInternal(resource, alwaysRetain, priority, true);
	}

	private ResourceObjectPrefetchRequest PrefetchResourceInternal(ResourceObject resource, bool alwaysRetain = false, float priority = 0.2f, bool ignoreInternalCount = false)
	{
		if( resource != null && resource.IsValid )
		{
			// The cap is checked before the dictionary. When the cap is full, even a key that
			// already has a request returns null, and that request's retain flag and priority are
			// not updated.
			if( ignoreInternalCount == true || 
				m_inFlightRequestCount < m_maxInFlightRequests )
			{
				var key = ResourceObjectsManager.GetPrefetchKey (resource);

				ResourceObjectPrefetchRequest request = null;
				if( string.IsNullOrEmpty(key) == false && !m_inFlightRequests.TryGetValue(key, out request ))
				{
						request = ResourceObjectsManager.Prefetch(resource, priority);
						// A null result is stored as well, so later calls with the same key return
						// null without retrying until Reset clears the dictionary.
						m_inFlightRequests[key] = request;

						if( request != null )
						{
							// Assets that are already prefetched take no slot under the cap.
							m_inFlightRequestCount += (request.IsPrefetched ? 0: 1);
							MelriLor.Core.Log.Debug("** Resource Object Prefetcher initialise Prefetch {0}. Count {1}", key, m_inFlightRequestCount);
						}
				}

				if( request != null )
				{
					// Retain can only be switched on here, never back off.
					request.Retain |= alwaysRetain;
					// Priority is only ever raised: a request first made at 0.2 and later at 0.8
					// stays at 0.8, even if it is asked for at 0.2 again.
					request.SystemPriority = Mathf.Max (request.SystemPriority, priority);

					// This wakes the polling coroutine so the request gets its Update calls.
					m_prefetchesInFlight |= !request.IsPrefetched;
				}

				return request;
			}
		}

		return null;
	}

	private void PrefetchCityNode(Definitions.MapNodeDefinition nodeDef, bool ignoreInternalCount)
	{
		for (int j = 0; j < nodeDef.BattleWaves.Count; ++j) 
		{
			for (int k = 0; k < nodeDef.BattleWaves[j].Monsters.Count; ++k) 
			{
				Definitions.MonsterSpawnDefinition monsterDef = nodeDef.BattleWaves[j].Monsters [k];
				PrefetchMonster (MonsterFactory.GetMonsterPayload(monsterDef.Identifier), ignoreInternalCount);
			}
		}

		if (nodeDef.Boss != null)
		{
			PrefetchMonster (MonsterFactory.GetMonsterPayload(nodeDef.Boss.Identifier), ignoreInternalCount);
		}

		if( nodeDef.BossMinions != null )
		{
			for (int j = 0; j < nodeDef.BossMinions.Count; ++j) 
			{
				Definitions.MonsterSpawnDefinition monsterDef = nodeDef.BossMinions[j];
				PrefetchMonster (MonsterFactory.GetMonsterPayload(monsterDef.Identifier), ignoreInternalCount);
			}
		}

		BackgroundManifest.BackgroundGraphics backgroundDef = BackgroundsManifest.GetBackgroundGraphicsByName (nodeDef.BackgroundId);
		if (backgroundDef != null) 
		{
			PrefetchResourceInternal(backgroundDef.BattleBackground, false, 0.2f, ignoreInternalCount);
		}
	}

	private void PrefetchCityAssets(MapCityResource cityResource, bool ignoreInternalCount)
	{
		PrefetchResourceInternal(cityResource, false, 0.8f, ignoreInternalCount);
	}

	private int GetPlayerCurrentNode()
	{
		for (int i = 0; i < Singleton<PlayerState>.Instance.Map.City.Nodes.Count; ++i)
		{
			if (!Singleton<PlayerState>.Instance.Map.City.Nodes[i].Unlocked) 
			{
				// The current node is the one just before the first locked node.
				return Singleton<PlayerState>.Instance.Map.City.Nodes[i].Number - 1;
			}
		}

		// When every node is unlocked, this returns 0, so look-ahead counts from the start of the
		// numbering.
		return 0;
	}

	private static void AddIfNotNull<T>(HashSet<T> collection, T value) where T : class
	{
		if( value != null )
		{
			collection.Add(value);
		}
	}

	// Private data
	private Dictionary<string, ResourceObjectPrefetchRequest> m_inFlightRequests = new Dictionary<string, ResourceObjectPrefetchRequest>();
	/// <summary>
	/// Counts unfinished requests as of the last poll or the last start; PrefetchResourceInternal
	/// compares it with m_maxInFlightRequests.
	/// </summary>
	private int m_inFlightRequestCount = 0;
	private bool m_prefetchesInFlight = false;

	/// <summary>
	/// These limits are editable in the Unity inspector; the values shown are only the defaults.
	/// </summary>
	[SerializeField]
	private int m_maxNodesToSeekAheadStandard = 25;
	[SerializeField]
	private int m_maxNodesToSeekAhead3G = 5;

	/// <summary>
	/// Only the internal calls respect this cap; callers that pass ignoreInternalCount true can
	/// push the count beyond it.
	/// </summary>
	[SerializeField]
	private int m_maxInFlightRequests = 2;
}
