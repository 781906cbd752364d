using System.Collections;
using System.Collections.Generic;

using Definitions;
using MelriLor.FenbeLio;
using MM.Online;
using MM.Online.Models;

/// <summary>
/// The campaign map: the city being played, the difficulties reached and the progress of every
/// city, kept in step with the server's map.
/// </summary>
public class PlayerStateMap : PlayerStateMapBase
{
	private PlayerState m_state;

	public PlayerStateMap( PlayerState state )
	{
		m_state = state;
		PlayerCities = new Dictionary<MapDifficulty, Dictionary<int, PlayerCityMapProgress>>();
	}

	public MapDifficulty CurrentDifficulty { get; private set; }
	public MapDifficulty HighestDifficulty { get; private set; }
	public Dictionary<MapDifficulty, Dictionary<int, PlayerCityMapProgress>> PlayerCities { get; private set; }

	/// <summary>
	/// Numbers of the current city's nodes whose cleanup is ready to collect.
	/// </summary>
	public List<int> ReadyCleanups
	{
		get
		{
			List<int> ready = new List<int>();
			if ( m_city != null )
			{
				for ( int i = 0; i < m_city.Nodes.Count; ++i )
				{
					if ( m_city.Nodes[i].CleanupReady )
					{
						ready.Add( m_city.Nodes[i].Number );
					}
				}
			}
			return ready;
		}
	}

	/// <summary>
	/// Server epoch of the first running cleanup to end, or 0 when none is running.
	/// </summary>
	public long SoonestCleanup
	{
		get
		{
			long soonest = 0;
			if ( m_city != null )
			{
				for ( int i = 0; i < m_city.Nodes.Count; ++i )
				{
					MapNode node = m_city.Nodes[i];
					if ( node.Cleaning )
					{
						long time = (long)( node.CleanupTime - Helpers.EpochTimeStamp ).TotalSeconds;
						if ( soonest == 0 || time < soonest )
						{
							soonest = time;
						}
					}
				}
			}
			return soonest;
		}
	}

	public override void NodeStarted( MapNode node )
	{
		m_state.StartCoroutine( NodeRequest( MM.Online.Requests.Map.NodeStart( node ) ) );
	}

	public override void NodeFinished( MapNode node )
	{
		m_state.StartCoroutine( NodeRequest( MM.Online.Requests.Map.NodeFinish( node ) ) );
	}

	public void NodeFinishCleanup( List<int> nodes )
	{
		m_state.StartCoroutine( NodeFinishCleanupRequest( nodes ) );
	}

	private IEnumerator NodeRequest( ServiceRequest request )
	{
		yield return request;
	}

	private IEnumerator NodeFinishCleanupRequest( List<int> nodes )
	{
		var request = MM.Online.Requests.Map.NodeFinishCleanup( nodes );
		yield return request;

		if ( request.CleanResponse != null )
		{
			WindowFlow.Instance.Trigger<MapService.CleanupRewardResponse>( "CleanupReward", request.CleanResponse );
		}
	}

	/// <summary>
	/// True when the city has been reached in that difficulty; a reached city without a progress
	/// record is one the server no longer lists, so it comes back with a null progress.
	/// </summary>
	public bool GetProgressForCity( MapDifficulty difficulty, int city, out PlayerCityMapProgress progress )
	{
		progress = null;
		Dictionary<int, PlayerCityMapProgress> cities;
		if ( !PlayerCities.TryGetValue( difficulty, out cities ) )
		{
			return false;
		}

		cities.TryGetValue( city, out progress );
		int highest = 0;
		foreach ( int reached in cities.Keys )
		{
			highest = reached > highest ? reached : highest;
		}
		return city >= 1 && city <= highest;
	}

	public int GetTotalStarsForDifficulty( MapDifficulty difficulty )
	{
		int stars = 0;
		Dictionary<int, PlayerCityMapProgress> cities;
		if ( PlayerCities.TryGetValue( difficulty, out cities ) )
		{
			foreach ( PlayerCityMapProgress progress in cities.Values )
			{
				stars += progress.Stars;
			}
		}
		return stars;
	}

	/// <summary>
	/// The furthest city reached in the difficulty, or its first city when none has been.
	/// </summary>
	public MapAreaDefinition HighestUnlockedCity( MapDifficulty difficulty )
	{
		int highest = 1;
		Dictionary<int, PlayerCityMapProgress> cities;
		if ( PlayerCities.TryGetValue( difficulty, out cities ) )
		{
			foreach ( int reached in cities.Keys )
			{
				highest = reached > highest ? reached : highest;
			}
		}
		return MapDatabase.Instance.GetCity( highest, difficulty );
	}

	public void OnServerMapUpdated( ServerPlayerMap serverMap )
	{
		CurrentDifficulty = serverMap.Difficulty;
		HighestDifficulty = serverMap.HighestDifficulty;

		PlayerCities.Clear();
		for ( int i = 0; i < serverMap.Cities.Count; ++i )
		{
			PlayerCityMapProgress progress = serverMap.Cities[i];
			Dictionary<int, PlayerCityMapProgress> cities;
			if ( !PlayerCities.TryGetValue( progress.Difficulty, out cities ) )
			{
				cities = new Dictionary<int, PlayerCityMapProgress>();
				PlayerCities.Add( progress.Difficulty, cities );
			}
			cities[progress.City] = progress;
		}

		MapDatabase database = MapDatabase.Instance;
		MapAreaDefinition area = database.GetCity( serverMap.City, serverMap.Difficulty );
		if ( area == null )
		{
			return;
		}

		// Node objects are kept while the city stays the same, as the event map does.
		if ( m_city == null || m_city.Definition != area )
		{
			m_city = new MapCity( this, area, database.GetNextCity( area, serverMap.Difficulty ) );
		}

		int count = System.Math.Min( m_city.Nodes.Count, serverMap.Nodes.Count );
		for ( int i = 0; i < count; ++i )
		{
			UpdateNode( m_city.Nodes[i], serverMap.Nodes[i] );
		}

		MapCityUpdated( m_city );
	}

	public void OnServerMapNodeUpdated( int index, ServerPlayerMap.Node serverNode )
	{
		MapNode existing = m_city.Nodes[index];
		UpdateNode( existing, serverNode );
		MapNodeUpdated( existing );
	}

	private static void UpdateNode( MapNode node, ServerPlayerMap.Node serverNode )
	{
		node.UpdateFrom( serverNode );
		node.SetCleanupTime( serverNode.CleanupEpoch > 0 ? Helpers.EpochTimeToUTCTime( serverNode.CleanupEpoch ) : default(System.DateTime) );
	}
}
