/*
 * A singleton that owns every part of the player's client-side state, one component object each
 * for monsters, artefacts, wallet, maps, alliance, gacha and so on, and hands them out through
 * read-only properties. Components that need a back-reference are given this instance when they
 * are built, so they can reach sibling components or start coroutines. Login records the player
 * identifier. Reset gives most components a new instance, which drops any delegates hooked on the
 * old ones. ActiveMap points at either the regular map or the event map.
 */
using UnityEngine;

using MelriLor.Core;
using MM.Online;
using MM.Online.Models;

using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

public class PlayerState : Singleton<PlayerState>
{
	private long m_identifier;

	private PlayerStateArtefacts m_artefacts;
	private PlayerStateMonsters m_monsters = new PlayerStateMonsters();
	private PlayerStateWallet m_wallet = new PlayerStateWallet();	
	private PlayerStateLevelling m_levelling = new PlayerStateLevelling();
	private PlayerStateStore m_store;

	private PlayerStateInventory m_inventory;
	private PlayerStateFriendHelper m_helper = new PlayerStateFriendHelper();
	private PlayerStateInbox m_inbox = new PlayerStateInbox();
	private PlayerStateEventMap m_eventMap;
	private PlayerStateAlliance m_alliance;
	private PlayerStateMap m_map;
	private PlayerStateSubscription m_subscription = new PlayerStateSubscription();
	private PlayerStateGacha m_gacha = new PlayerStateGacha();
	
	public long Identifier { get { return m_identifier; } }
	
	public PlayerStateArtefacts Artefacts { get{ return m_artefacts; } }
	public PlayerStateMonsters Monsters { get{ return m_monsters; } }
	public PlayerStateWallet Wallet { get{ return m_wallet; } }
	public PlayerStateLevelling Levelling { get { return m_levelling; } }
	public PlayerStateInventory Inventory { get { return m_inventory; } }
	public PlayerStateGacha Gacha { get { return m_gacha; } }
	public PlayerStateFriendHelper Helper { get { return m_helper; } }
	public PlayerStateInbox Inbox { get { return m_inbox; } }
	public PlayerStateEventMap EventMap { get { return m_eventMap; } }
	public PlayerStateMap Map { get { return m_map; } }
	public PlayerStateStore Store { get { return m_store; } }
	public PlayerStateMapBase ActiveMap { get; private set; }
	public PlayerStateAlliance Alliance { get { return m_alliance; } }
	public PlayerStateSubscription Subscription { get { return m_subscription; } }

	/// <summary>
	/// This compares references, so it is true only when SetActiveMap was given the exact object
	/// held in m_eventMap; after Reset a new event map exists and any older one no longer matches.
	/// </summary>
	public bool IsInEventMap { get { return ActiveMap == m_eventMap; } }


	/// <summary>
	/// Components that take this are built here rather than in field initialisers, because a field
	/// initialiser cannot reference this.
	/// </summary>
	private void Awake()
	{
		m_eventMap = new PlayerStateEventMap( this );
		m_map = new PlayerStateMap( this );
		m_artefacts = new PlayerStateArtefacts( this );
		m_inventory = new PlayerStateInventory( this );
		m_alliance = new PlayerStateAlliance( this );
		m_store = new PlayerStateStore();
		
		m_gacha.Initialise(this);
		m_subscription.Initialise(this);

		ActiveMap = m_map;
	}

	public void Login( long identifier )
	{
		m_identifier = identifier;
	}

	public void Reset()
	{
		m_identifier = 0;

		m_monsters = new PlayerStateMonsters();
		m_wallet = new PlayerStateWallet();	
		m_levelling = new PlayerStateLevelling();
		m_helper = new PlayerStateFriendHelper();
		m_inbox = new PlayerStateInbox();
		m_eventMap = new PlayerStateEventMap( this );
		m_map = new PlayerStateMap( this );
		m_artefacts = new PlayerStateArtefacts( this );
		m_inventory = new PlayerStateInventory( this );
		m_alliance = new PlayerStateAlliance( this );
		
		// Gacha, store and subscription are reset in place rather than replaced, so the message
		// handlers registered by their Initialise calls in Awake stay attached to the same
		// objects.
		m_gacha.Reset();
		m_store.Reset();
		m_subscription.Reset();

		// The previous map objects have just been discarded, so ActiveMap must be pointed at the
		// new regular map or it would keep referencing a stale one.
		ActiveMap = m_map;
	}

	public void SetActiveMap( PlayerStateMapBase map )
	{
		ActiveMap = map;
	}
}
