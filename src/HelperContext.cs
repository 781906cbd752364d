/*
 * Coordinates the friend helper screen. It reads the friend helper state, then either refreshes
 * the helper populator or starts a helper sync, and it runs the connect and invite requests fired
 * by FacebookButtonPopulator clicks. m_lastTimeSync limits syncs started from OnEnable to one per
 * minute, while syncs forced by the SyncRequired state skip that limit. The populator is refreshed
 * after each sync or connect request, and a connect that needs a full sync marks the profile as
 * restored and resets the window flow.
 */
using MM;
using MM.Online;
using MM.Online.Requests;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HelperContext : MonoBehaviour
{
    [SerializeField]
    private HelperSelectPopulator m_helperSelectPopulator;

    private DateTime m_lastTimeSync = Helpers.EpochTimeStamp;

    void OnEnable()
    {
        // Refresh returns true only when it has already started a sync. Otherwise a sync runs if
        // the last one began more than a minute ago: a sync 90 seconds ago triggers another, one
        // 30 seconds ago does not.
        if (!Refresh())
        {
            if ((DateTime.UtcNow - m_lastTimeSync).TotalMinutes > 1.0)
            {
                SyncHelpers();
            }
        }
    }

    public bool Refresh()
    {
        var state = HelperState.GetFriendHelperState();

        bool result = false;

        // States not listed here neither refresh nor sync, and return false.
        switch(state)
        {
            case HelperState.State.LoginRequired:
            case HelperState.State.InviteOrWaitRequired:
            case HelperState.State.InviteRequired:
            case HelperState.State.FriendAvailable:

                m_helperSelectPopulator.RefreshFriendHelper();

                break;

            case HelperState.State.SyncRequired:

                SyncHelpers();
                result = true;

                break;
        }

        return result;
    }

    private void SyncHelpers()
    {
        // The stamp is taken when the sync starts, not when it ends, so enabling again within the
        // minute won't start another sync from OnEnable.
        m_lastTimeSync = DateTime.UtcNow;
        StartCoroutine(SyncAllHelpers());
    }

    public void OnButtonPressed(FacebookButtonPopulator buttonPopulator)
    {
        switch (buttonPopulator.FacebookButtonType)
        {
            case FacebookButtonPopulator.Type.Invite:
                StartCoroutine(InviteFriendsFacebook(buttonPopulator));
                break;

            case FacebookButtonPopulator.Type.Connect:
                StartCoroutine(ConnectToFacebook(buttonPopulator));
                break;
        }
    }

    private IEnumerator SyncAllHelpers()
    {
        // The loading view is shown until the request finishes; the populator is then refreshed on
        // success and on failure alike.
        m_helperSelectPopulator.ShowFriendLoading();

        SyncAllHelpers sync = new SyncAllHelpers();

        yield return sync;

        if (sync.IsSuccessful)
        {
            m_helperSelectPopulator.RefreshFriendHelper();
        }
        else
        {
            m_helperSelectPopulator.RefreshFriendHelper();
        }
    }

    private IEnumerator ConnectToFacebook(FacebookButtonPopulator populator)
    {
        populator.Button.ButtonState = ButtonType.Loading;

        FacebookConnectAuth request = FacebookAPI.ConnectToFacebook();

        yield return request;

        // The button returns to its social look whether or not the request succeeded.
        populator.Button.ButtonState = ButtonType.Social;

        MM.Log.DebugYellow("request.IsSuccessful {0}", request.IsSuccessful);

        if (request.IsSuccessful)
        {
            MM.Log.DebugYellow("request.FullSyncRequired {0}", request.FullSyncRequired);
            if(request.FullSyncRequired)
            {
                PrivateUserStateService privateUserState = CoreObjectManager.ServiceManager.GetService<PrivateUserStateService>();
                // The full sync reports back through SyncFinished; the helper refresh below runs
                // without waiting for it.
                privateUserState.Synchronise(new PrivateUserStateService.SynchroniseFinished(SyncFinished), true);
            }
        }

        m_helperSelectPopulator.RefreshFriendHelper();
    }

    private void SyncFinished(bool success, PrivateUserStateService.SyncState currentSyncState, Dictionary<string, object> localData, Dictionary<string, object> serverData)
    {
        MM.Log.DebugYellow("SyncFinished success {0}", success);

        if(success)
        {
            FacebookRestore.ProfileHasBeenRestored = true;

            Singleton<WindowFlow>.Instance.Reset();
        }
    }

    private IEnumerator InviteFriendsFacebook(FacebookButtonPopulator populator)
    {
        populator.Button.ButtonState = ButtonType.Loading;

        FacebookInviteFriends request = FacebookAPI.InviteFriends("Invite friends", "Get yourself some more helpers");

        yield return request;

        populator.Button.ButtonState = ButtonType.Social;

        if (request.IsSuccessful)
        {
        }
    }
}
