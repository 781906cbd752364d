/*
 * Tracks the helper monsters the player can borrow: one from a friend, one from an alliance
 * member, and a mercenary. Each server message either builds a fresh monster definition tagged
 * with its helper type, or clears the slot and records when the next helper becomes available.
 * Friend and alliance helpers are wrapped in small holder classes. A mercenary change is reported
 * to listeners only when the definition actually differs.
 */
using System;

using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MelriLor.Social;

using Definitions;
using MM.Online;
using MM.Online.Models;

public class FriendMonster
{
	public FriendMonster()
	{
	}
	
	public MonsterDefinition Monster { get; private set; }
	public FacebookFriend FacebookFriend { get; private set; }
	public User FenbelioFriend { get; private set; }
	
	public void SetFriendHelper( MonsterDefinition definition, FacebookFriend friend, User fenbelioFriend )
	{
		Monster = definition;
		FacebookFriend = friend;
		FenbelioFriend = fenbelioFriend;
	}
}

public class AllianceMonster
{
	public AllianceMonster()
	{
	}

	public MonsterDefinition Monster { get; private set; }
	public long AllianceUserFenbeLioId { get; private set; }
	
	public void SetAllianceHelper( MonsterDefinition definition, long memberId )
	{
		Monster = definition;
		AllianceUserFenbeLioId = memberId;
	}
}

public class PlayerStateFriendHelper
{
	public PlayerStateFriendHelper()
	{
		// Both availability times start at the converter's value for epoch time 0 until the server
		// sends a real time.
		NextAvailable = Helpers.EpochTimeToUTCTime( 0 );
		NextAllianceAvailable = Helpers.EpochTimeToUTCTime( 0 );
		m_hasFriends = false;
	}
	
	public Action<MonsterDefinition,MonsterDefinition> MercenaryChanged = (MonsterDefinition a, MonsterDefinition b) => {};
	
	// General
	
	private bool m_hasFriends;
	private FriendMonster m_friendMonster;
	private AllianceMonster m_allianceMonster;
	
	public FriendMonster CurrentSocialMonster
	{
		get { return m_friendMonster; }
		private set { m_friendMonster = value; }
	}

	public AllianceMonster CurrentAllianceMonster
	{
		get { return m_allianceMonster; }
		private set { m_allianceMonster = value; }
	}

	public MonsterDefinition CurrentMercenaryMonster { get; private set; }

	public DateTime NextAvailable { get; private set; }
	public DateTime NextAllianceAvailable { get; private set; }


	// Public interface

	public bool HasFriends
	{
		get { return m_hasFriends; }
		set { m_hasFriends = value; }
	}

	public void OnServerFriendHelper( ServerFriendHelper friendHelper )
	{
		if ( friendHelper.SocialMonster != null && friendHelper.FenbeLioFriend != null )
		{			
			m_friendMonster = new FriendMonster();

			MonsterDefinition friendMonster = MonsterFactory.CreateMonsterDefinition( friendHelper.SocialMonster );
			// The friend's social profile is matched by primary auth service ID. List.Find returns
			// null when no profile matches, so FacebookFriend can be null while the FenbeLio user
			// is set.
			FacebookFriend fbFriend = FacebookManager.Instance.Friends.Find( friend => friendHelper.FenbeLioFriend.PrimaryAuthService.ID == friend.ID );
			m_friendMonster.SetFriendHelper( friendMonster, fbFriend, friendHelper.FenbeLioFriend );
			friendMonster.HelperType = HelperType.Friend;
		}
		else
		{
			m_friendMonster = null;
			NextAvailable = Helpers.EpochTimeToUTCTime( friendHelper.NextAvailableEpoch );
		}
		
		// Any friend-helper reply, with or without a monster, marks the player as having friends.
		// NextAvailable changes only in the no-monster branch and otherwise keeps its last value.
		m_hasFriends = true;
	}
	
	public void OnServerMercenaryHelper( MM.Online.ServerMonster mercenaryMonster )
	{
		MonsterDefinition previous = CurrentMercenaryMonster;

		CurrentMercenaryMonster = MonsterFactory.CreateMonsterDefinition( mercenaryMonster.Type, (int)mercenaryMonster.Tier, 0, (int) mercenaryMonster.Level );
		
		CurrentMercenaryMonster.Player = Player.Type.Human;
		CurrentMercenaryMonster.HelperType = HelperType.Mercenary;

		// A new definition object is always stored, but listeners hear of it only on the first
		// mercenary (previous is null) or when IsSameDefinition says it differs. Holders of the
		// old reference keep the old object.
		if ( previous == null || !previous.IsSameDefinition( CurrentMercenaryMonster ) )
		{
			MercenaryChanged( previous, CurrentMercenaryMonster );
		}
	}
	
	public void OnServerAllianceHelper( ServerFriendHelper friendHelper )
	{
        // An alliance helper needs both a monster and a non-zero member id; failing either clears
        // the slot and stores the next availability time instead.
        if (friendHelper.AllianceMonster != null && friendHelper.AllianceMonsterUserId != 0)
		{
			m_allianceMonster = new AllianceMonster();
		
			MonsterDefinition allianceMonster = MonsterFactory.CreateMonsterDefinition( friendHelper.AllianceMonster );
			allianceMonster.HelperType = HelperType.Alliance;
            m_allianceMonster.SetAllianceHelper( allianceMonster, friendHelper.AllianceMonsterUserId );		
		}
		else
		{
			m_allianceMonster = null;
			NextAllianceAvailable = Helpers.EpochTimeToUTCTime( friendHelper.NextAvailableAllianceEpoch );
		}
	}
}
