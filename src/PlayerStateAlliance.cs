using System.Collections.Generic;
using UnityEngine;

using MM.Online;
using MM.Online.Models;
using MelriLor.FenbeLio.Services;
using MelriLor.FenbeLio;

/// <summary>
/// Alliance membership, members, raid contexts and leaderboard data, synced from server messages.
/// </summary>
public class PlayerStateAlliance
{
	public class AllianceLeaderboards
	{
		public List<ServerAllianceRank> CurrentRankings = new List<ServerAllianceRank>();
		public List<ServerAllianceRank> PreviousRankings = new List<ServerAllianceRank>();
		public ServerAllianceRank AlliancePrevious;
	}

	private PlayerState m_state;

	public int MasterLevelRequired { get; set; }

	/// <summary>
	/// Events default to empty lambdas so they can be invoked without a null check.
	/// </summary>
	public System.Action AllianceLeave = () => {};
	public System.Action AllianceInfoUpdated = () => {};

	public Alliance Alliance { get; private set; }
	public bool IsAlliance { get; private set; }
	/// <summary>
	/// Logged in only once both the alliance data and the player's role have arrived.
	/// </summary>
	public bool IsLoggedIn { get { return Alliance != null && PlayerRole != null; } }
	public bool IsUnderAttack { get { return RaidEventContext != null && RaidEventContext.UnderAttack; } }
	public bool InBattle { get { return RaidBattleContext != null && RaidBattleContext.InBattle; } }
	
	public RaidBattleContext RaidBattleContext { get; private set; }
	public RaidEventContext RaidEventContext { get; private set; }
	public RaidUserAttackContext RaidUserAttackContext { get; private set; }
	public RaidCostVariables RaidCosts { get; private set; }
	public AllianceLab Lab { get; private set; }

	private List<AllianceMember> m_allianceMembers = new List<AllianceMember>();
	public List<AllianceMember> AllianceMembers { get { return m_allianceMembers; } }
	
	public AllianceLevelingState AllianceLeveling { get; private set; }
	public AllianceAttackCosts AllianceInitiateCosts { get; private set; }
	public AllianceXPLeaderboard AllianceXPLeaderboard { get; private set; }
	public AllianceLeaderboards Leaderboards { get; private set; }
	public RaidShield RaidShield { get; private set; }

	public AllianceMember.Role PlayerRole { get; private set; }
	public int AllianceRank { get; set; }
	public bool HasContribution { get; set; }

	/// <summary>
	/// Returns null when the current user is not in the loaded member list.
	/// </summary>
	public AllianceMember PlayerMember
	{
		get
		{
			UserService userservice =  CoreObjectManager.ServiceManager.GetService<UserService>();
			return GetMemberWithID( userservice.CurrentUser.FenbeLioID );
		}
	}
	
	public PlayerStateAlliance( PlayerState state )
	{
		m_state = state;
		// Default master level needed to use alliances; callers may overwrite it.
		MasterLevelRequired = 11;
		Leaderboards = new AllianceLeaderboards();
		RaidShield = new RaidShield();
	}
	
	/// <summary>
	/// Used when entering an alliance, clean out any old state
	/// </summary>
	public void ClearState()
	{
		RaidBattleContext = null;
		RaidEventContext = null;
		Lab = null;
		m_allianceMembers.Clear();
		RaidUserAttackContext = null;
		AllianceLeveling = null;
		PlayerRole = null;
		Alliance = null;
	}

	/// <summary>
	/// Only clear members. We don't want to reset raid state as it resets the battle test in the UI.
	/// This will cause buttons to flip visibility and become confusing
	/// </summary>
	public void ClearMembers()
	{
		m_allianceMembers.Clear();
	}
	
	/// <summary>
	/// Handles the case of an incomming server alliance 
	/// </summary>
	public void OnServerAlliance( ServerAlliance serverAlliance )
	{
		if( serverAlliance != null )
		{
			// The existing instance is synced in place so that holders of the reference see the
			// update.
			if( Alliance == null )
			{
				Alliance = new Alliance();
			}

			Alliance.SyncFrom( serverAlliance );
			AllianceInfoUpdated();
		}
	}
	
	public void OnServerLab( AllianceLab serverLab )
	{
		Lab = serverLab;
	}

	/// <summary>
	/// On Player Login  check if this is an alliance event
	/// Be mindful of timings for this event, sending back a sucessful alliance could result in a nullreferenceexception if the checking system
	/// has not completed and set up the alliancecontextmanager yet
	/// This result is also used as notification
	/// </summary>
	public void OnPlayerLoginCheckAlliance( bool isAlliance )
	{
		IsAlliance = isAlliance;
	}
	
	public void OnLeaveAlliance()
	{
		ClearState();
		AllianceLeave();
	}
	
	public void OnRaidCostsReceived( RaidCostVariables costs )
	{
		RaidCosts = costs;
	}
	
	/// <summary>
	/// On Raid State received updates the raid state. Different to an alliance update, This is for active raids
	/// </summary>
	public void OnRaidStateReceived( RaidEventContext eventContext, RaidBattleContext battleContext, RaidUserAttackContext raidState  )
	{
		RaidBattleContext = battleContext;
		RaidEventContext = eventContext;
		RaidUserAttackContext = raidState;
		
		if(AllianceInfoUpdated != null)
		{ AllianceInfoUpdated(); }
	}
	
	/// <summary>
	/// Handles the case of a batch of incoming members
	/// </summary>
	public void OnServerMembers( List<AllianceMember> serverMembers )
	{
		for ( int i = 0; i < serverMembers.Count; ++i )
		{
			AllianceMember serverMember = serverMembers[i];
			int index = m_allianceMembers.IndexOf( serverMember );
			
			if ( index != -1 )
			{
				m_allianceMembers[index].SyncFrom( serverMember );
			}
			else
			{
				m_allianceMembers.Add( serverMember );	
			}
		}
		
		AllianceInfoUpdated();
	}
	
	/// <summary>
	/// Handles messages from server to kick a user
	/// </summary>
    public void OnKickUser( long userId )
    {
        // Leaves the list and member count untouched when the user is not found.
        int userIndex = -1;

        for ( int i = 0; i < m_allianceMembers.Count; ++i )
        {
            AllianceMember serverMember = m_allianceMembers[i];
            if ( serverMember.UserId == userId )
            {
                userIndex = m_allianceMembers.IndexOf( serverMember );
                break;
            }
        }
        
        if ( userIndex != -1 )
        {
            m_allianceMembers.RemoveAt( userIndex );	
            // Assumes Alliance is set whenever a member is present; the count drops by exactly one
            // per removed member.
            Alliance.UpdateMemberCount((int)Alliance.MemberCount - 1);
        }
    }
	
	/// <summary>
	/// OnLeveling update, server result gives a success or failure flag
	/// </summary>
	public void OnLeveling( AllianceLevelingState state )
	{
		AllianceLeveling = state;
	}
	
	/// <summary>
	/// On Initiate Attack cost update, Only occurs in very limited scenarios but important to catch to update player dust if you have enough
	/// </summary>
	public void OnInitiateCosts( AllianceAttackCosts state )
	{
		AllianceInitiateCosts = state;
	}
	
	
	/// <summary>
	/// On XP Leaderboard recieved when requesting an index. Passes in a class that contains the index, inside data and a bool hasmore
	/// </summary>
	public void OnXPLeaderboardReceived( AllianceXPLeaderboard state )
	{
		// A null leaderboard keeps the previous one.
		if(state != null)
		{ AllianceXPLeaderboard = state; }
	}
	
	public void OnLeaderboards( AllianceService.AllianceLeaderboardResult result )
	{
		Leaderboards = new AllianceLeaderboards() { CurrentRankings = result.Current, PreviousRankings = result.Previous, AlliancePrevious = result.AlliancePrevious };
	}

	public void OnRaidShield( RaidShield shield )
	{
		RaidShield = shield;
	}

	/// <summary>
	/// Handles the case of an incomming server player role
	/// </summary>
	public void OnServerPlayerRole( AllianceMember.Role state )
	{
		PlayerRole = state;
	}

	/// <summary>
	/// Not a very performant method, creates garbage, but live with it :) could be way worse....
	/// </summary>
	public AllianceMember GetMemberWithID( long id )
	{
		AllianceMember member = AllianceMembers.Find( a => a.UserId == id );
		
		return member;
	}
}
