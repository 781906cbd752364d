/*
 * Classifies the friend-helper slot from login status, friend count and the stored helper. Checks
 * run in order and the first match wins, so anonymous or unauthenticated users always get
 * LoginRequired.
 */
using MelriLor;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using System;
using UnityEngine;

public class HelperState : MonoBehaviour
{
	public enum State
	{
		LoginRequired,
		InviteOrWaitRequired,
		InviteRequired,
		FriendAvailable,
		SyncRequired
	}

	public static State GetFriendHelperState()
	{
		UserService service = CoreObjectManager.ServiceManager.GetService<UserService>();
		bool loginRequired = !service.IsCurrentUserAuthenticated || service.CurrentUser.IsAnonymous;
		PlayerStateFriendHelper helper = Singleton<PlayerState>.Instance.Helper;
		if (loginRequired)
		{
			return State.LoginRequired;
		}
		if (service.CurrentUserFriends.Count == 0)
		{
			return State.InviteRequired;
		}
		// An epoch-zero NextAvailable with no social monster means the helper data has not been
		// synced yet.
		if (helper.CurrentSocialMonster == null && helper.NextAvailable == Helpers.EpochTimeToUTCTime(0L))
		{
			return State.SyncRequired;
		}
		if (helper.CurrentSocialMonster != null)
		{
			return State.FriendAvailable;
		}
		// A future NextAvailable means a friend helper comes back later, and a past one falls back
		// to InviteRequired.
		if (helper.NextAvailable > DateTime.UtcNow)
		{
			return State.InviteOrWaitRequired;
		}
		return State.InviteRequired;
	}

	public static TimeSpan NextAvailableFriendMonster()
	{
		return TimeSpan.FromSeconds(-1.0);
	}
}
