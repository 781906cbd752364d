/*
 * Runs the hub's load cycle and watches its raid timers. Setting HubState notifies the screen. For
 * HubLoading it then starts the payout claim and the defence-report fetch, and it fills the hub,
 * which at once moves to HubLoaded and refreshes the screen. While the hub is loaded, Update
 * watches the event payout, under-attack and raid timers. When one finishes, it re-fetches the
 * alliance once, guarded by m_refreshingAlliance, and returns to HubLoading, which restarts the
 * cycle. Raid button presses are routed to windows according to the current raid phase.
 */
using MM.Online;
using MM.Online.Models;
using MM.Online.Requests;
using MelriLor.Core;
using System.Collections;
using UnityEngine;

public class AllianceHubContext : MonoBehaviour
{
    public AllianceHUBScreen Screen;

	private TimeService m_timeService;
    
	[SerializeField] TextTimer m_eventPayoutTimer = null;

	//Raid
	[Header("Raid")]
	[SerializeField] RaidContainerAttack m_attackContainer = null;
	[SerializeField] RaidContainerBeingAttacked m_underAttackContainer = null;

	public enum State
    {
		HubLoading,
		HubLoaded,
    }

	/// <summary>
	/// The setter notifies on every assignment, even when the value is unchanged.
	/// </summary>
	State m_hubState = State.HubLoading;
	public State HubState
	{
		get { return m_hubState; }
		set 
		{ 
			m_hubState = value;
			OnStateChange(m_hubState);
		}
	}
    /// <summary>
    /// Written by FetchDefenceReport and read directly by AllianceHUBScreen. It stays null until a
    /// report with a raid id arrives.
    /// </summary>
    public AllianceRaidDefenseReport m_defenceReport;
    public AllianceRaidAttackReport AttackReport;

    PlayerStateAlliance m_allianceState;


    private void OnEnable()
    {
		m_allianceState = PlayerState.Instance.Alliance;
		m_timeService = Services.TimeService;
        // Every enable re-enters HubLoading, which claims payouts and fetches the report again.
        HubState = State.HubLoading;
    }
	
	private void OnStateChange(State newState)
	{
		Screen.OnHubStateChange(newState);

		// Switches on m_hubState, which the setter has already set to newState.
		switch (m_hubState)
        {
            case State.HubLoading:
            {
                CheckPendingPopups();
                // CheckPendingPopups only starts coroutines, so the hub fills before their
                // requests finish. The report reaches the screen later through
                // DefenceReportAvailable.
                PopulateHub();
			} break;
			default:
				break;
        }
	}

    /// <summary>
    /// Stops Update from starting a second refresh while one is running. PopulateHub clears it.
    /// </summary>
    private bool m_refreshingAlliance = false;
    [Header("Popup Notifier")]
    [Tooltip("Maximum hours remaining before we display the Popup Confirm for joining a raid")]
    public float HoursLeft = 0.5f;

    private void PopulateHub()
	{
		if (m_allianceState.RaidEventContext != null)
		{
			m_eventPayoutTimer.Expires = m_allianceState.RaidEventContext.EndTime;
		}
		
		if (m_allianceState.RaidUserAttackContext != null)
		{
			m_attackContainer.Populate();
		}


        // Entering HubLoaded is what enables the timer checks in Update.
        HubState = State.HubLoaded;
        m_refreshingAlliance = false;
        Screen.Refresh();
	}
	
	private void Update()
	{
		if (m_refreshingAlliance || m_hubState != State.HubLoaded) { return; }

		//Time to refresh
		if (m_allianceState.RaidEventContext != null)
		{
			// Each branch starts at most one refresh and returns. The under-attack timer is
			// checked only while the payout timer is still running.
			if (m_eventPayoutTimer.Finished)
			{
				StartCoroutine(RefreshAlliance());
				return;
			}
			else if (m_allianceState.RaidEventContext.UnderAttack)
			{
				if (m_underAttackContainer.AttackTimer.Finished)
				{
					StartCoroutine(RefreshAlliance());
					return;
				}
			}
		}

		if (m_allianceState.RaidBattleContext != null)
		{
			// A positive AllianceId is treated as an active raid battle. The attack container is
			// hidden before its refresh.
			if (m_allianceState.RaidBattleContext.AllianceId > 0)
			{
				if (m_attackContainer.RaidTimer.Finished)
				{
					m_attackContainer.gameObject.SetActive(false);
					StartCoroutine(RefreshAlliance());
					return;
				}
			}
		}
	}

	private IEnumerator RefreshAlliance()
	{
		if (!m_refreshingAlliance)
		{
			// Set before the yield so that Update cannot queue another refresh, and it stays set
			// until PopulateHub clears it.
			m_refreshingAlliance = true;
			RequestBlockerScreen.Instance.Show();

			var request = AllianceRequest.GetUserAlliance(false);
            yield return request;

			RequestBlockerScreen.Instance.Hide();

			// Even after a failure, HubLoading is still set, so the hub repopulates from the state
			// it already holds.
			if (!request.IsSuccessful)
			{
				WindowFlow.Instance.Trigger("Map");
			}

			HubState = State.HubLoading;
		}
	}

    private IEnumerator PopulateEventVault()
    {
        yield break;
    }


	private IEnumerator PopulateRaidState()
    {
        yield break;
	}

	/// <summary>
	/// Does nothing when there is no attack context. Otherwise it waits for the confirmation
	/// coroutine.
	/// </summary>
	public IEnumerator OnInitiateAttackPressed(FactionType factionType)
    {
        if(m_allianceState.RaidUserAttackContext != null)
        {
            yield return StartCoroutine(ConfirmStartRaidPopup(factionType));
        }
    }

    private IEnumerator ConfirmStartRaidPopup(FactionType factionType)
    {
        var expiration = m_allianceState.RaidEventContext.EndTime;
        var RemainingTime = expiration.Subtract(MM.Online.Services.TimeService.ComputedCurrentServerTime);

        // With enough time left, the attack starts without a popup. For example, 0.2 hours left is
        // 12 minutes, which is under 0.5, so the popup is shown.
        if(RemainingTime.TotalHours >= HoursLeft)
        {
            InitiateAttack(factionType);
            yield break;
        }
        
        object[] parameters = new object[] {RemainingTime.ToReadableString()};
        ErrorContext context = new ErrorContext(
                Localization.Instance.TranslateWithParameter("RAID_SHORT_MSG", parameters), 
                "CONTINUE",
                "BACK",
                ButtonType.CTP,
                ButtonType.Normal,
                "ARE_YOU_SURE");

        var popup = SceneSingleton<ErrorPopup>.Instance;
        // The callback recomputes the remaining time and rewrites the message when the seconds
        // component differs. It returns whether the message changed.
        yield return popup.ShowAndWaitWithAction(context, () => {
            var remain = expiration.Subtract(MM.Online.Services.TimeService.ComputedCurrentServerTime);
            bool updateString = (remain.Seconds != RemainingTime.Seconds);

            RemainingTime = remain;
            if (updateString)
            {
                parameters[0] = RemainingTime.ToReadableString();
                context.OverrideString = Localization.Instance.TranslateWithParameter("RAID_SHORT_MSG", parameters);
            }

            return updateString;
        });

        // Only a Negative result starts the attack. Any other result leaves the hub as it is.
        if(context.Result == ErrorPopup.Result.Negative)
        {
            InitiateAttack(factionType);
        }

    }

    /// <summary>
    /// Start opens the attack window with the chosen faction. PickTeam and the opponent or spectate
    /// phases open their selection windows, and Ended does nothing.
    /// </summary>
    private void InitiateAttack(FactionType factionType)
    {
        if (m_allianceState.RaidUserAttackContext != null)
        {
            switch (m_allianceState.RaidUserAttackContext.Phase)
            {
                case RaidBattlePhase.Start:
                {
                    var data = new AllianceAttackData();
                    data.FactionType = factionType;
                        
                    WindowFlow.Instance.Trigger("AllianceAttack", data);
                } break;
                case RaidBattlePhase.Ended:
                {

                } break;
                case RaidBattlePhase.PickTeam:
                {
                    WindowFlow.Instance.Trigger("AllianceTeamSelect");
                } break;
                case RaidBattlePhase.PickOpponent:
                case RaidBattlePhase.Spectate:
                {
                    WindowFlow.Instance.Trigger("AllianceOpponentSelect");
                } break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Routes the same way as InitiateAttack except that it has no Start case.
    /// </summary>
    public void OnJoinRaid()
    {
        if (m_allianceState.RaidUserAttackContext != null)
        {
            switch (m_allianceState.RaidUserAttackContext.Phase)
            {
                case RaidBattlePhase.PickTeam:
                {
                    WindowFlow.Instance.Trigger("AllianceTeamSelect");
                }
                break;
                case RaidBattlePhase.PickOpponent:
                case RaidBattlePhase.Spectate:
                {
                    WindowFlow.Instance.Trigger("AllianceOpponentSelect");
                }
                break;
                default:
                    break;
            }
        }
    }

    private void CheckPendingPopups()
    {
        // Both coroutines run at the same time.
        StartCoroutine(ClaimUnclaimedPayouts());
        StartCoroutine(FetchDefenceReport());
    }

    IEnumerator ClaimUnclaimedPayouts()
    {
        var playerState = PlayerState.Instance;

        // Visual currency updates stay blocked while the claim runs. They remain blocked when the
        // payout window opens and are unblocked here otherwise.
        playerState.Wallet.BlockVisualCurrencyUpdate = true;
        RequestBlockerScreen.Instance.Show();
        var rewards = MM.Online.Inbox.ClaimAllianceEventRewards();

        yield return rewards;

        RequestBlockerScreen.Instance.Hide();

        if (rewards.IsSuccessful && rewards.RewardAvailable)
        {
            WindowFlow.Instance.Trigger<AllianceLabWeeklyPayout>("AllianceWeeklyLabPayout", rewards.PayoutSummary);
        }
        else
        {
            playerState.Wallet.BlockVisualCurrencyUpdate = false;
        }
    }

    private IEnumerator FetchDefenceReport()
    {
        var request = Raid.FetchLatestDefenseReport();
        yield return request;

        // A report is kept only when the request succeeded and the report has a raid id. Otherwise
        // the previous report stays in place.
        if (request.IsSuccessful && request.Report != null && request.Report.RaidId != null)
        {
            m_defenceReport = request.Report;
            Screen.DefenceReportAvailable();
        }
    }
}
