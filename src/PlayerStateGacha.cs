/*
 * Holds the gacha cooldown times and the monster and artefact prize pools, fed entirely by message
 * handlers that Initialise registers with MessageDispatcher. Time messages carry epoch values that
 * are turned into DateTime binary form and stored as longs. The public properties turn them back
 * with DateTime.FromBinary. Pool messages map identifiers to counts and are merged into lists
 * whose order is kept. Reset empties the pools and times but leaves the handlers registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using MelriLor.Core;
using MelriLor.FenbeLio;
using MM.Online;

using Definitions;

public class PlayerStateGacha : IPlayerStateComponent
{	
	private ObfuscatedLong m_nextMonsterFreePlay;
	private ObfuscatedLong m_nextArtefactFreePlay;
	private ObfuscatedLong m_nextSurplusFreePlay;
	/// <summary>
	/// IVI use starts as available at construction time, since the stored value is the current UTC
	/// time.
	/// </summary>
	private ObfuscatedLong m_iviNextAvailable = new ObfuscatedLong( DateTime.UtcNow.ToBinary() );

	private List<GachaMonster> m_monsterGachaPool = new List<GachaMonster>();
	private List<GachaArtefact> m_artefactGachaPool = new List<GachaArtefact>();

	public DateTime NextSurplusFreePlay { get { return DateTime.FromBinary( (long)m_nextSurplusFreePlay ); } }
	public DateTime NextMonsterFreePlay { get { return DateTime.FromBinary( (long)m_nextMonsterFreePlay ); } }
	public DateTime NextArtefactFreePlay { get { return DateTime.FromBinary( (long)m_nextArtefactFreePlay ); } }
	public DateTime NextIVIUseAvailable { get { return DateTime.FromBinary( (long)m_iviNextAvailable ); } }

	public List<GachaMonster> Monsters { get { return m_monsterGachaPool; } }
	public List<GachaArtefact> Artefacts { get { return m_artefactGachaPool; } }

	public void Initialise( PlayerState state )
	{
		// Handlers are registered here rather than in a constructor, so Initialise must be called
		// once, which PlayerState does in Awake, before any of these messages can update this
		// object.
		MessageDispatcher.Instance.AddMessageObjectHandler( "ivi_available", OnIviNextAvailable );
		MessageDispatcher.Instance.AddMessageObjectHandler( "monster_free", OnMonsterNextAvailable );
		MessageDispatcher.Instance.AddMessageObjectHandler( "artefact_free", OnArtefactNextAvailable );
		MessageDispatcher.Instance.AddMessageObjectHandler( "surplus_free", OnSurplusNextAvailable );

		MessageDispatcher.Instance.AddMessageHandler( "gacha_monsters", OnGachaMonstersReceived );
		MessageDispatcher.Instance.AddMessageHandler( "gacha_artefacts", OnGachaArtefactsReceived );
	}

	public void Reset()
	{
		m_nextMonsterFreePlay = null;
		m_nextArtefactFreePlay = null;
		m_nextSurplusFreePlay = null;
		m_iviNextAvailable = new ObfuscatedLong( DateTime.UtcNow.ToBinary() );

		m_monsterGachaPool = new List<GachaMonster>();
		m_artefactGachaPool = new List<GachaArtefact>();
	}

	private void OnIviNextAvailable( object value)
	{
		m_iviNextAvailable = (ObfuscatedLong)GetEpochFromBinary( value );
	}

	private void OnMonsterNextAvailable( object value)
	{
		m_nextMonsterFreePlay = (ObfuscatedLong)GetEpochFromBinary( value );
	}

	private void OnArtefactNextAvailable( object value)
	{
		m_nextArtefactFreePlay = (ObfuscatedLong)GetEpochFromBinary( value );
	}

	private void OnSurplusNextAvailable( object value )
	{
		m_nextSurplusFreePlay = (ObfuscatedLong)GetEpochFromBinary( value );
	}

	private long GetEpochFromBinary( object value )
	{
		// Convert.ChangeType accepts any IConvertible payload, so the value may arrive as int,
		// double or string. For example, an int 5 becomes 5L, is converted as an epoch time to a
		// UTC DateTime, and that DateTime's ToBinary form is returned for storage.
		object convertedValue = Convert.ChangeType( value, typeof( long ) );
		return Helpers.EpochTimeToUTCTime( (long)convertedValue ).ToBinary();
	}

	private void OnGachaMonstersReceived( IDictionary<string, object> gachaMonstersData )
	{
		foreach ( KeyValuePair<string, object> kvp in gachaMonstersData )
		{
			MonstersDatabase database = MonstersDatabase.Instance;
			string identifier = kvp.Key;
			MonsterDescription monsterDesc;
			// Unboxing with a direct cast needs each value to be boxed as a long; any other boxed
			// type throws InvalidCastException.
			long count = (long)kvp.Value;

			if ( database.GetMonster( identifier, out monsterDesc ) )
			{
				GachaMonster gachaMonster = m_monsterGachaPool.Find( a => a.Monster.Identifier == identifier );
				// Known identifiers are merged, and identifiers the database does not know are
				// skipped. For example, {"a": 3} first appends a with count 3, a later {"a": 5}
				// updates the count in place, and {"a": 0} removes the entry.
				if ( gachaMonster == null )
				{
					// Client logic assumes that new members are added to the end of the gacha pool!!
					m_monsterGachaPool.Add( new GachaMonster { Monster = monsterDesc, Count = count } );
				}
				else
				{
					// a) Remove old entry - server will update again
					// b) Just update amends the current position, destroying the client side sorting logic
					if ( count <= 0 )
					{
						m_monsterGachaPool.Remove( gachaMonster );
					}
					else
					{
						gachaMonster.Count = count;
					}
				}
			}
		}
	}

	private void OnGachaArtefactsReceived( IDictionary<string, object> gachaArtefactsData )
	{
		foreach ( KeyValuePair<string, object> kvp in gachaArtefactsData )
		{
			MonstersDatabase database = MonstersDatabase.Instance;
			string identifier = kvp.Key;
			ArtefactDefinition artefactdef;
			long count = (long)kvp.Value;

			if ( database.GetArtefact( identifier, out artefactdef ) )
			{
				// The artefact pool follows the same merge rules as the monster pool, keyed by
				// artefact definition identifier.
				GachaArtefact gachaArtefact = m_artefactGachaPool.Find( a => a.Artefact.Identifier == identifier );
				if ( gachaArtefact == null )
				{
					// Client logic assumes that new members are added to the end of the gacha pool!!
					m_artefactGachaPool.Add( new GachaArtefact { Artefact = artefactdef, Count = count } );
				}
				else
				{
					// a) Remove old entry - server will update again
					// b) Just update amends the current position, destroying the client side sorting logic
					if ( count <= 0 )
					{
						m_artefactGachaPool.Remove( gachaArtefact );
					}
					else
					{
						gachaArtefact.Count = count;
					}
				}
			}
		}
	}
	
	public int GetArtefactPoolCount()
	{
		int artefactPoolCount = 0;
		// Counts are summed across all entries, so counts of 2 and 3 give 5, and an empty pool
		// gives 0.
		for ( int i = 0; i < m_artefactGachaPool.Count; ++i )
		{
			GachaArtefact artefact = m_artefactGachaPool[i];
			artefactPoolCount += (int)artefact.Count;
		}

		return artefactPoolCount;
	}
}
