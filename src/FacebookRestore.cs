using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MM.Online;

/// <summary>
/// Restores a profile kept on a Facebook account: links Facebook and, when that account already
/// has a profile, loads it from the server in place of this one.
/// </summary>
public class FacebookRestore : MonoBehaviour
{
	/// <summary>
	/// Set once a profile has been loaded from another account, so the flow knows it was replaced.
	/// </summary>
	public static bool ProfileHasBeenRestored;

	/// <summary>
	/// True while the restore runs, false when it ends.
	/// </summary>
	public event Action<bool> FacebookRestoreChange;
	/// <summary>
	/// Raised when a restored profile replaces the current one.
	/// </summary>
	public event Action FacebookRestoreTriggered;

	private bool m_restoring;

	public void OnRestoreClicked()
	{
		if (!m_restoring)
		{
			StartCoroutine(Restore());
		}
	}

	private IEnumerator Restore()
	{
		m_restoring = true;
		if (FacebookRestoreChange != null)
		{
			FacebookRestoreChange(true);
		}

		FacebookConnectAuth request = FacebookAPI.ConnectToFacebook();
		yield return request;

		if (request.IsSuccessful && request.FullSyncRequired)
		{
			bool finished = false;
			PrivateUserStateService privateUserState = CoreObjectManager.ServiceManager.GetService<PrivateUserStateService>();
			privateUserState.Synchronise((bool success, PrivateUserStateService.SyncState state, Dictionary<string, object> localData, Dictionary<string, object> serverData) =>
			{
				finished = true;
				if (success)
				{
					ProfileHasBeenRestored = true;
					if (FacebookRestoreTriggered != null)
					{
						FacebookRestoreTriggered();
					}
				}
			}, true);
			yield return new WaitUntil(() => finished);
		}

		m_restoring = false;
		if (FacebookRestoreChange != null)
		{
			FacebookRestoreChange(false);
		}
	}
}
