/*
 * Holds the map for a timed event, built from the event's area definition and kept in step with
 * server node data. Node start and finish are sent as server requests run as coroutines on the
 * owning PlayerState. A full map update can rebuild the city and then copies server state onto
 * nodes by position. A single-node update changes one node by index.
 */
using System.Collections;
using System.Collections.Generic;

using MelriLor.FenbeLio;
using MelriLor.Core;
using MM.Online.Models;
using MM.Online;
using Definitions;

using UnityEngine;
using MelriLor.FenbeLio.Services;

public class PlayerStateEventMap : PlayerStateMapBase
{
	private int m_eventID;
	private PlayerState m_state;

	public PlayerStateEventMap( PlayerState state )
	{
		m_state = state;
	}

	public int EventID { get { return m_eventID; } }

	public override void NodeFinished( MapNode node )
	{		
		// PlayerStateEventMap is not a MonoBehaviour, so it borrows the PlayerState instance to
		// run the request coroutine.
		m_state.StartCoroutine( NodeFinishRequest( node ) );
	}

	public override void NodeStarted( MapNode node )
    {
		m_state.StartCoroutine( NodeStartRequest( node ) );
	}

	private IEnumerator NodeStartRequest( MapNode node )
	{
		yield return Events.NodeStart( m_eventID, node );
	}

	private IEnumerator NodeFinishRequest( MapNode node )
	{
		yield return Events.NodeFinish( m_eventID, node );
	}

	public void OnServerMapUpdated( ServerEventMap serverMap )
	{
		// The event id is stored before any lookup, so later node requests use it even if the
		// event or its definition cannot be found.
		m_eventID = serverMap.EventID;

		EventsService es = EventsService.Instance;
		MapEvent me = es.GetEventForId( m_eventID );
		
		if ( me != null )
		{
			string eventId;
			Helpers.TryGetTypedValue( me.StatusData.EventData, "event_id", out eventId );

			EventsDatabase database = EventsDatabase.Instance;

			EventDefinition eventDefinition = database.GetEventDefinition( eventId );
			if ( eventDefinition == null )
			{
				Debug.LogError( "Map Event referencing unknown region: " + eventId );
				return;
			}

			MapAreaDefinition area = eventDefinition.CityDefinition;

			// The city is rebuilt only when none exists or the event points at a different area.
			// Otherwise existing nodes are reused and just refreshed.
			if ( City == null || City.Definition.Identifier != area.Identifier )
			{
				m_city = new MapCity ( this, area, null, true );
			}
			
			// Nodes are paired by position up to the shorter list. For example, 10 city nodes and
			// 12 server nodes update the first 10 and ignore the last 2.
			var count = Mathf.Min( City.Nodes.Count, serverMap.Nodes.Count );
			for ( int i = 0; i < count; ++i )
			{
				ServerEventMap.Node newServerNode = serverMap.Nodes[i];

				MapNode existing = City.Nodes[i];

				existing.UpdateFrom( newServerNode );
			}
			
			MapCityUpdated( m_city );
		}
		else
		{
			Debug.LogError( "Map Event not found! We are not in sync!" );
		}
	}

	public void OnServerMapNodeUpdated( int index, ServerEventMap.Node serverNode )
	{
		// This needs m_city to have been built by an earlier OnServerMapUpdated. The index uses
		// the same positional order as that method.
		MapNode existing = m_city.Nodes[index];
		existing.UpdateFrom( serverNode );
		MapNodeUpdated( existing );
	}
}
