/*
 * Decides when to show the rate-the-game prompt and keeps its counters in private user state. The
 * impression count and a support-no-thanks flag are stored under fixed keys and saved locally
 * after each change, and ShouldShowRateGameNow combines them with the battle result and NUF
 * progress.
 */
using System;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using UnityEngine;
using MM.Online;

public static class RateGame
{
    const string KeyRateGameTimesSeen = "RateGameTimesSeen";
    const string KeyRateGameNoSupportThanks = "RateGameSupportNoThanks";

    static PrivateUserStateService m_privateUserState = null;
    static PrivateUserStateService PrivateUserState
    {
        get {
            // The service is fetched once and cached for later calls.
            if(m_privateUserState == null)
            {
                m_privateUserState = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.PrivateUserStateService>();
			}
			return m_privateUserState;
		}
	}
	
	public static int RateGameImpressionCount()
	{
		var timesSeen = PrivateUserState.GetUserStateData(KeyRateGameTimesSeen);
		if (timesSeen != null)
		{
			// A missing key counts as 0 views; present values are converted to int.
			return Convert.ToInt32(timesSeen);
		}
		else
		{
			return 0;
		}
    }

    public static void FlagNUFSeenAgain()
    {
        var timesSeen = PrivateUserState.GetUserStateData(KeyRateGameTimesSeen);
        int timesSeenInt = timesSeen == null ? 0 : Convert.ToInt32(timesSeen);
        timesSeenInt++;

        PrivateUserState.SetUserStateData(KeyRateGameTimesSeen, timesSeenInt);
        PrivateUserState.StoreLocalDataLocally();
    }

    public static bool ShouldShowRateGameNow()
    {
        // The prompt is only ever considered after a victory.
        if (!BattleResults.Instance.Victory)
        {
            return false;
        }

        var privateUserState = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<PrivateUserStateService>();

        var timesSeen = PrivateUserState.GetUserStateData(KeyRateGameTimesSeen);
        int timesSeenInt = timesSeen == null ? 0 : Convert.ToInt32(timesSeen);

        var supportNoThanks = PrivateUserState.GetUserStateData(KeyRateGameNoSupportThanks);
        bool supportNoThanksSeen = supportNoThanks == null ? false : Convert.ToBoolean(supportNoThanks);

        bool NufStartCompletedRightNow = NUF.NodeCompleted(9) && !NUF.NodeCompleted(10);
        bool NufFireflyCompletedRightNow = NUF.NodeCompleted(19) && !NUF.NodeCompleted(20);
        // Only two showings exist: the first needs no prior view and NUF node 9 completed with
        // node 10 not yet, the second needs exactly one prior view, node 19 completed with 20 not
        // yet, and the no-thanks flag set. A count of two or more never shows.
        bool first = timesSeenInt == 0 && NufStartCompletedRightNow;
        bool second = timesSeenInt == 1 && NufFireflyCompletedRightNow && supportNoThanksSeen;
        bool show = first || second;

        return show;
    }

    public static void FlagRateGameSupportNoThanks()
    {
        PrivateUserState.SetUserStateData(KeyRateGameNoSupportThanks, true);
        PrivateUserState.StoreLocalDataLocally();
    }

    public static void UnflagRateGameSupportNoThanks()
    {
        PrivateUserState.DeleteUserStateData(KeyRateGameNoSupportThanks);
        PrivateUserState.StoreLocalDataLocally();
    }

    // Rate The Game
    public static void OSRateTheGame()
    {
        // Rating clears the no-thanks flag before opening the URL from Links.RateGame.
        PrivateUserState.DeleteUserStateData(KeyRateGameNoSupportThanks);
        PrivateUserState.StoreLocalDataLocally();

        var url = Links.RateGame();
        Application.OpenURL(url);
    }
}
