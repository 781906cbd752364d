/*
 * Runs a time-limited, repeatable purchase offer. Its state (times shown, start, end, accepted) is
 * saved through PrivateUserStateService under four keys and read back on every property access.
 * CheckOffer is the entry point: it stops pending timers, asks ShouldInitiateOffer whether a new
 * window opens, stores the start and end times, and restarts coroutines that wait for the end or
 * the next start. It then raises OfferAvailableChanged when availability flips and opens the
 * window. A new offer starts only after a battle has begun this session. Accepting or declining
 * saves locally and calls CheckOffer(false), which refreshes state without showing the screen.
 */
using System;
using System.Collections;
using UnityEngine;
using MelriLor;
using MelriLor.Core;

public class FirstTimeOffer : Singleton<FirstTimeOffer>
{
	//persisted
	private const string KeyFTOTimesSeen = "FTOTimesSeen";
	private const string KeyFTOOfferStart = "FTOOfferStart";
	private const string KeyFTOOfferEnd = "FTOOfferEnd";
	private const string KeyFTOAccepted = "FTOAccepted";

	//transient
	private FirstTimeOfferConfig m_Config;
	private MelriLor.FenbeLio.Services.PrivateUserStateService m_privateUserState;
	/// <summary>
	/// Availability reported on the last check, so OfferAvailableChanged fires only on a change;
	/// Awake seeds it from OfferRunning.
	/// </summary>
	private bool m_lastOfferAvailable;
	/// <summary>
	/// Null whenever no end timer is pending; CheckOffer tests this before starting one, so it
	/// never runs two at once.
	/// </summary>
	private Coroutine m_waitOfferEnd;
	private Coroutine m_waitNextOfferStart;

	private FirstTimeOffer()
	{
	}

	//ui visibility events
	public static Action<bool> OfferAvailableChanged = delegate { };

	#region properties
	/// <summary>
	/// Static, so it survives the singleton being recreated and resets only on a new process;
	/// OnBattleStarted sets it and CheckOffer uses it to gate new offers.
	/// </summary>
	private static bool m_HasEnteredBattleSinceBoot = false; //Don't want to show offer immediately as saving dialog pops up

	/// <summary>
	/// Fetched from the service manager on first use and then cached; every persisted property
	/// reads and writes through it.
	/// </summary>
	private MelriLor.FenbeLio.Services.PrivateUserStateService PrivateUserState
	{
		get
		{
			if (m_privateUserState == null)
			{
				m_privateUserState = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.PrivateUserStateService>();
			}

			return m_privateUserState;
		}
	}

	private FirstTimeOfferConfig Config
	{
		get
		{
			if (m_Config == null)
			{
				m_Config = ConfigManager.Instance.GetConfig<FirstTimeOfferConfig>();
			}

			return m_Config;
		}
	}


	private int TimesSeen
	{
		get
		{
			// A missing key reads as 0, meaning the offer has never been shown.
			int timesSeen = PrivateUserState.GetUserStateData(KeyFTOTimesSeen) == null ? 0 : Convert.ToInt32(PrivateUserState.GetUserStateData(KeyFTOTimesSeen));
			return timesSeen;
		}
		set
		{
			PrivateUserState.SetUserStateData(KeyFTOTimesSeen, value);
		}
	}

	public bool OfferRunning
	{
		get
		{
			DateTime endTime = OfferEnd;
			// Running needs three things: the offer is not accepted, an end time is stored, and
			// that end is not yet past server time. For example, an end 30 s from now gives true,
			// and an end 1 s ago gives false.
			return !Accepted && endTime != DateTime.MinValue && endTime >= TimeNow();
		}
	}

	public TimeSpan OfferTimeRemaining
	{
		get
		{
			DateTime endTime = OfferEnd;
			// TimeSpan.MinValue marks "no offer stored". After the end time the result goes
			// negative.
			if (endTime == DateTime.MinValue) return TimeSpan.MinValue;

			return endTime.Subtract(TimeNow());
		}
	}

	private DateTime OfferStart
	{
		get
		{
			// DateTime.MinValue is the sentinel for "never started", which CheckOffer tests before
			// starting the next-start timer.
			DateTime startTime = PrivateUserState.GetUserStateData(KeyFTOOfferStart) == null ? DateTime.MinValue : Convert.ToDateTime(PrivateUserState.GetUserStateData(KeyFTOOfferStart));
			return startTime;
		}
		set
		{
			PrivateUserState.SetUserStateData(KeyFTOOfferStart, value);
		}
	}

	private DateTime NextOfferStart
	{
		get
		{
			// The next window opens m_secondsBetweenOffers after the last start, e.g. a start at 0
			// s with 86400 gives 86400 s.
			return OfferStart.Add(TimeSpan.FromSeconds(Config.m_secondsBetweenOffers));
		}
	}

	public DateTime OfferEnd
	{
		get
		{
			DateTime endTime = PrivateUserState.GetUserStateData(KeyFTOOfferEnd) == null ? DateTime.MinValue : Convert.ToDateTime(PrivateUserState.GetUserStateData(KeyFTOOfferEnd));
			return endTime;
		}
		set
		{
			PrivateUserState.SetUserStateData(KeyFTOOfferEnd, value);
		}
	}

	private bool Accepted
	{
		get
		{
			// An unset key counts as not accepted.
			bool accepted = PrivateUserState.GetUserStateData(KeyFTOAccepted) == null ? false : Convert.ToBoolean(PrivateUserState.GetUserStateData(KeyFTOAccepted));
			return accepted;
		}
		set
		{
			PrivateUserState.SetUserStateData(KeyFTOAccepted, value);
		}
	}

	#endregion

	/// <summary>
	/// Seeds the last-known availability here, so the first CheckOffer raises the event only on a
	/// real change.
	/// </summary>
	private void Awake()
	{
		Battle.BattleStartedGlobal += OnBattleStarted;
		m_lastOfferAvailable = OfferRunning;
	}

	private void OnDestroy()
	{
		Battle.BattleStartedGlobal -= OnBattleStarted;
	}

	private void OnBattleStarted(Battle battle)
	{
		m_HasEnteredBattleSinceBoot = true;
	}

	/// <summary>
	/// CheckOffer calls this first, so each check rebuilds both timers from the currently stored
	/// times.
	/// </summary>
	public void KillCoroutines()
	{
		if (m_waitOfferEnd != null)
		{
			StopCoroutine(m_waitOfferEnd);
			m_waitOfferEnd = null;
		}

		if (m_waitNextOfferStart != null)
		{
			StopCoroutine(m_waitNextOfferStart);
			m_waitNextOfferStart = null;
		}
	}

	public bool CheckOffer(bool showOfferIfValid = true)
	{
		KillCoroutines();

		// A new offer needs both the schedule rule and a battle this session; an offer already
		// running counts as available even without a battle.
		bool initiateOffer = ShouldInitiateOffer() && m_HasEnteredBattleSinceBoot;
		
		bool offerRunning = OfferRunning;
		bool offerAvailable = initiateOffer || offerRunning;

		if (!Accepted)
		{
			// Reads the stored state again, so a running offer keeps its times and only an expired
			// or never-started one is restarted.
			if (!OfferRunning) //if handling a new offer
			{
				if (initiateOffer) //offer should be shown this session
				{
					InitiateNextOffer();
				}
			}
		}

		//if an offer is currently running, start a timer for when it ends
		if (OfferEnd != DateTime.MinValue && OfferEnd >= TimeNow() && m_waitOfferEnd == null)
		{
			// Started after any initiation above, so the wait uses the end time that was just
			// stored.
			m_waitOfferEnd = StartCoroutine(WaitOfferEnd());
		}

		//if the next offer is yet to be shown, start a timer for when it starts
		if (OfferStart != DateTime.MinValue && NextOfferStart >= TimeNow() && m_waitNextOfferStart == null)
		{
			m_waitNextOfferStart = StartCoroutine(WaitOfferStart());
		}

		//if the value has changed, call OfferAvailableChanged to update UI
		if (offerAvailable != m_lastOfferAvailable)
		{
			OfferAvailableChanged(offerAvailable);
		}

		//if applicable, show the offer screen
		if (initiateOffer && showOfferIfValid)
		{
			// ShowOffer(true) also counts an impression before opening the window.
			ShowOffer(true);
		}

		m_lastOfferAvailable = offerAvailable;

		return initiateOffer && showOfferIfValid; //so external systems can see whether offer screen will show
	}

	DateTime TimeNow()
	{
		// All offer timing uses the computed server time, so the device clock has no effect on it.
		return MM.Online.Services.TimeService.ComputedCurrentServerTime;
	}

	/// <summary>
	/// Never opens after acceptance. On the first impression it opens only while
	/// NUF.NodeStarted(14) is true and NUF.NodeStarted(15) is false. It always opens when no end is
	/// stored. Otherwise it opens once NextOfferStart is within 2 seconds, and only while TimesSeen
	/// is below m_maxImpressions.
	/// </summary>
	bool ShouldInitiateOffer()
	{
		bool accepted = Accepted;
		if (accepted)
		{
			return false;
		}

		int timesSeen = TimesSeen;

		if (timesSeen == 0)
		{
			bool mapNodeStarted = NUF.NodeStarted(14) && !NUF.NodeStarted(15); // If map node 15 has started we don't want to show it.
			return mapNodeStarted;
		}

		//ensure the offer has been initialized
		if (OfferEnd == DateTime.MinValue) return true;

		DateTime now = TimeNow();

		// The 2-second slack lets a slightly early check pass, e.g. NextOfferStart at 100 s and
		// now 98.5 s gives 100.5 > 100. With m_maxImpressions 3, no new window opens once
		// TimesSeen reaches 3.
		if (now.Add(TimeSpan.FromSeconds(2)) > NextOfferStart && timesSeen < Config.m_maxImpressions)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Opens a window from now that lasts m_secondsOfferDuration and saves it; TimesSeen is counted
	/// in ShowOffer, not here.
	/// </summary>
	void InitiateNextOffer()
	{
		OfferStart = TimeNow();
		// OfferStart is read back from storage here, so the end is computed from the value just
		// saved.
		OfferEnd = OfferStart.Add(TimeSpan.FromSeconds(Config.m_secondsOfferDuration));

		//Store the local data
		PrivateUserState.StoreLocalDataLocally();
	}

	void SetupNextOffer()
	{
		TimesSeen = TimesSeen + 1;
		PrivateUserState.StoreLocalDataLocally();
	}

	/// <summary>
	/// Sleeps in real time until half a second past the stored end, so OfferRunning is false by
	/// then, and rechecks without showing; this is what turns the UI off when the offer expires.
	/// </summary>
	IEnumerator WaitOfferEnd()
	{
		TimeSpan until = OfferEnd - TimeNow();

		yield return new WaitForSecondsRealtime((float)until.TotalSeconds + 0.5f);

		m_waitOfferEnd = null;
		CheckOffer(false); //update state
	}

	/// <summary>
	/// Uses the same half-second margin past NextOfferStart; it only clears its handle afterwards.
	/// </summary>
	IEnumerator WaitOfferStart()
	{
		TimeSpan until = NextOfferStart - TimeNow();

		yield return new WaitForSecondsRealtime((float)until.TotalSeconds + 0.5f);

		m_waitNextOfferStart = null;
	}

	/// <summary>
	/// Declining changes no stored value, so a running offer stays available until its end time.
	/// </summary>
	public void OnOfferDeclined()
	{
		PrivateUserState.StoreLocalDataLocally();

		CheckOffer(false); //update state
	}

	/// <summary>
	/// Once Accepted is set, OfferRunning and ShouldInitiateOffer both return false, so the refresh
	/// reports the offer as unavailable.
	/// </summary>
	public void OnOfferAccepted()
	{
		Accepted = true;

		PrivateUserState.StoreLocalDataLocally();

		CheckOffer(false); //update state
	}

	/// <summary>
	/// Opens from the button pass false and are not counted toward m_maxImpressions; the method
	/// always returns true.
	/// </summary>
	public bool ShowOffer(bool systemInitiated = false)
	{
		if (systemInitiated)
		{
			SetupNextOffer(); //Save so that even if abandon game still see it
		}

		Singleton<WindowFlow>.Instance.Trigger("FirstTimeOffer");
		return true;
	}
}
