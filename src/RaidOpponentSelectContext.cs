using Definitions;
using MM.Online;
using MM.Online.Models;
using MelriLor.Core;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RaidOpponentSelectContext : MonoBehaviour
{
	public RaidOpponentSelectScreen Screen;
	[HeaderAttribute("UI")]
	[SerializeField] private UberButton LeaveRaidButton;

	[SerializeField] private TextTimer m_raidTimer;
	[SerializeField] private GameObject m_loadingSpinner;

	private PlayerStateAlliance m_allianceState;

	/// <summary>
	/// With no raid battle context the rest of the setup is skipped, so the timer and opponent
	/// search never start and the raid-ended popup sends the user to the hub.
	/// </summary>
	private void OnEnable()
	{
		m_allianceState = Singleton<PlayerState>.Instance.Alliance;
		if (m_allianceState.RaidBattleContext == null)
		{
			//The user doesn't belong to a raid, possibly because it is over, so tell them and send them back to the hub
			StartCoroutine(OnRaidTimerExpired());
			return;
		}

		m_raidTimer.Expires = m_allianceState.RaidBattleContext.EndTime;

		// Spectators cannot leave the raid, so the leave button is hidden only for the spectate
		// phase.
		bool isSpectator = m_allianceState.RaidUserAttackContext.Phase == RaidBattlePhase.Spectate;
		LeaveRaidButton.gameObject.SetActive(!isSpectator);

		// Both coroutines run together, so the raid can end while the opponent search is still
		// waiting.
		StartCoroutine(WaitForRaidEndTimer());
		StartCoroutine(FindOpponents());
	}

	/// <summary>
	/// Hides the spinner in case the screen closes before the search finishes.
	/// </summary>
	private void OnDisable()
	{
		m_loadingSpinner.SetActive(false);
	}

	private IEnumerator WaitForRaidEndTimer()
	{
		// Polls once per frame until the timer passes the raid end time.
		while (!m_raidTimer.Finished)
		{
			yield return new WaitForEndOfFrame();
		}

		yield return OnRaidTimerExpired();
	}

	/// <summary>
	/// Shared exit path for an ended raid, a missing raid context and a failed opponent search. It
	/// always returns the user to the alliance hub after the popup closes.
	/// </summary>
	private IEnumerator OnRaidTimerExpired()
	{
		//Raid has expired, tell the user and go back to the hub
		ErrorContext context = new ErrorContext(
			Singleton<Localization>.Instance.Translate("SYN_RAIDENDED"),
			"OK", null, ButtonType.CTP, ButtonType.Normal, "SORRY");

		yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(context);

		Singleton<WindowFlow>.Instance.Trigger("AllianceHub");
	}

	private IEnumerator FindOpponents()
	{
		m_loadingSpinner.SetActive(true);

		RaidFindOpponent request = new RaidFindOpponent();
		yield return request;

		m_loadingSpinner.SetActive(false);

		// Any failed opponent search is treated as the raid being over.
		if (!request.IsSuccessful)
		{
			yield return OnRaidTimerExpired();
			yield break;
		}

		Screen.OpponentPopulator.UpdateOpponents(request.Opponents);
	}

	public void OnLeaveRaidPressed()
	{
		StartCoroutine(ConfirmLeaveRaidPopup());
	}

	private IEnumerator ConfirmLeaveRaidPopup()
	{
		ErrorContext context = new ErrorContext(
			Singleton<Localization>.Instance.Translate("LEAVE_RAID_POPUP"),
			"STAY_IN_RAID", "LEAVE_RAID", ButtonType.CTP, ButtonType.Normal, "ARE_YOU_SURE");
		yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(context);
		// The No response is the LEAVE_RAID button, because STAY_IN_RAID is the first, confirming
		// button.
		if (context.Result == ErrorContext.Response.No)
		{
			SceneSingleton<RequestBlockerScreen>.Instance.Show();

			LeaveRaidButton.ButtonState = ButtonType.Loading;

			RaidTeamWithdraw request = Raid.LeaveRaid();
			yield return request;

			LeaveRaidButton.ButtonState = ButtonType.Normal;

			SceneSingleton<RequestBlockerScreen>.Instance.Hide();

			// On failure the user stays on this screen with the button restored.
			if (request.IsSuccessful)
			{
				Singleton<WindowFlow>.Instance.Trigger("AllianceHub");
			}
		}
	}

	public void OnBackPressed()
	{
		Singleton<WindowFlow>.Instance.Trigger("AllianceHub");

	}

	public void Commit(RaidOpponentEntry opponent)
	{
		StartCoroutine(StartBattle(opponent));
	}

	/// <summary>
	/// Exits early when no attacker has health, after hiding the blocker and clearing the entry's
	/// loading state.
	/// </summary>
	private IEnumerator StartBattle(RaidOpponentEntry opponentEntry)
	{
		opponentEntry.SetLoading(true);

		//Show loading screen
		SceneSingleton<RequestBlockerScreen>.Instance.Show();

		//Prepare a battle

		RaidOpponent opponent = opponentEntry.RaidOpponent;
		BattleContext battleEvent = Singleton<BattleContext>.Instance;

		//Get monsters that are attackers and still have health, and order them
		List<MonsterDefinition> playerMonsters = Singleton<PlayerState>.Instance.Monsters.FindAll((m) =>
		{
			return (m.IsRaidAttacker && OnlineHelper.CurrentServerHealth(m) > 0);
		});

		// The battle receives attackers in their saved raid order, not list order.
		playerMonsters = playerMonsters.OrderBy(m => m.RaidAttackerOrder).ToList();

		if (playerMonsters.Count == 0)
		{
			SceneSingleton<RequestBlockerScreen>.Instance.Hide();
			opponentEntry.SetLoading(false);
			yield break;
		}

		RaidBattle raid = new RaidBattle(opponent, playerMonsters);

		battleEvent.SetupBattle(raid);

		// The failure callback is set after SetupBattle and before loading, so a failed start
		// refreshes the list and shows the popup.
		battleEvent.OnStartBattleFailed = () =>
		{
			OnOpponentUnavailble();
		};

		yield return battleEvent.LoadBattleRoutine();
		//Clear the loading screen and start the battle
		SceneSingleton<RequestBlockerScreen>.Instance.Hide();

		opponentEntry.SetLoading(false);

		yield break;
	}

	/// <summary>
	/// Both coroutines start at once, so the popup can appear while the refreshed list is still
	/// loading.
	/// </summary>
	public void OnOpponentUnavailble()
	{
		//Refresh the list of opponents
		StartCoroutine(FindOpponents());
		//Show a popup saying opponent not available
		StartCoroutine(OpponentNotAvailablePopup());
	}

	private IEnumerator OpponentNotAvailablePopup()
	{
		ErrorContext context = new ErrorContext(
			Singleton<Localization>.Instance.Translate("OPPONENT_UNAVAILABLE_BODY"),
			"OK", string.Empty, ButtonType.CTP, ButtonType.None, "OPPONENT_UNAVAILABLE");

		yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(context);
	}
}
