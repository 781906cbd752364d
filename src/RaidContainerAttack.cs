/*
 * Panel for the alliance's own raid attack. Populate reads the user's raid phase to choose between
 * the join, enter and results buttons; when a raid battle context exists it then shows the
 * opponent's name, faction colour, enemies left and an end timer. The results button claims the
 * attack report from the server behind a request blocker, then stores the report and opens the
 * raid results window.
 */
using System.Collections;
using MM.Online;
using MM.Online.Models;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class RaidContainerAttack : MonoBehaviour
{
	///--------------------------------------------------------------------------------------------
	#region Inner

	private enum RaidContainerState
	{
		Attack,
		AttackResults
	}

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Properties

	public TextTimer RaidTimer { get { return m_raidTimer; } }

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region UI

	[SerializeField]
	[Header("UI")]
	private ElementalColouring m_element;

	[SerializeField]
	private TextTimer m_raidTimer;

	[SerializeField]
	private Text m_allianceName;

	[SerializeField]
	private SmartText m_enemiesRemaining;

	[SerializeField]
	private GameObject m_JoinRaidButton;

	[SerializeField]
	private GameObject m_EnterRaidButton;

	[SerializeField]
	private GameObject m_AttackResultButton;

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Context

	[SerializeField]
	[Header("Context")]
	private AllianceHubContext m_context;

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Methods

	public void Populate()
	{
		//Set the panels based upon the state of the attack..
		PlayerStateAlliance alliance = PlayerState.Instance.Alliance;
		// May be null; it is only used after the phase switch, where its values overwrite any
		// shown from an ended raid's report.
		RaidBattleContext context = alliance.RaidBattleContext;

		// A phase not listed here leaves the three buttons as they were.
		switch (alliance.RaidUserAttackContext.Phase)
		{
			case RaidBattlePhase.PickTeam:
				m_JoinRaidButton.SetActive(true);
				m_EnterRaidButton.SetActive(false);
				m_AttackResultButton.SetActive(false);
				break;
			case RaidBattlePhase.PickOpponent:
			case RaidBattlePhase.Spectate:
				m_EnterRaidButton.SetActive(true);
				m_JoinRaidButton.SetActive(false);
				m_AttackResultButton.SetActive(false);
				break;
			case RaidBattlePhase.Ended:
				AllianceRaidAttackReport attackReport = alliance.RaidUserAttackContext.AttackReport;
				// Without an attack report nothing changes for the Ended phase, so the results
				// button stays in its earlier state.
				if (attackReport != null)
				{
					m_allianceName.text = attackReport.EnemyName;
					m_element.CurrentElement = ElementType(attackReport.EnemyFaction);
					m_enemiesRemaining.SetText("SYN_RAIDENDED");
					m_AttackResultButton.SetActive(true);
					m_raidTimer.gameObject.SetActive(false);
				}
				break;
		}

		// When a battle context is present, its opponent name, element and timer replace values
		// set by the Ended branch, and the timer is shown again.
		if (context != null)
		{
			// Show the stuff in the attack screen...
			m_allianceName.text = context.OpponentName;
			m_element.CurrentElement = ElementType(context.FactionType);
			m_enemiesRemaining.gameObject.SetActive(true);
			m_enemiesRemaining.SetText("ENEMIES_REMAINING", context.OpponentsRemaining);
			m_raidTimer.gameObject.SetActive(true);
			m_raidTimer.Expires = context.EndTime;
		}
	}

	private Element.Type ElementType(FactionType faction)
	{
		switch (faction)
		{
			case FactionType.Blue:
				return Element.Type.Water;
			case FactionType.Dark:
				return Element.Type.Dark;
			case FactionType.Green:
				return Element.Type.Earth;
			case FactionType.Light:
				return Element.Type.Light;
			case FactionType.Red:
				return Element.Type.Fire;
			default:
				// An unknown faction is logged and falls back to Fire, so the panel still gets a
				// colour.
				MelriLor.Core.Log.Error("Unknown Faction '" + faction + "'");
				return Element.Type.Fire;
		}
	}

	#endregion
	///--------------------------------------------------------------------------------------------

	#region Callbacks

	public void ShowAttackResults()
	{
		StartCoroutine(ClaimAttackResult());
	}

	private IEnumerator ClaimAttackResult()
	{
		// The blocker and the button's loading state cover the whole request and are both cleared
		// once it returns, whether or not it succeeded.
		SceneSingleton<RequestBlockerScreen>.Instance.Show();

		UberButton button = m_AttackResultButton.GetComponent<UberButton>();
		button.ShowLoading();

		ClaimAttackReportRequest request = Raid.ClaimAttackReport();
		yield return request;

		button.HideLoading();
		SceneSingleton<RequestBlockerScreen>.Instance.Hide();

		// On failure nothing more happens, and the results button can be pressed again.
		if (request.IsSuccessful)
		{
			m_context.AttackReport = request.Report;
			// The report is stored in the hub context and in BattleResults before the results
			// window opens, so that window can read it.
			MelriLor.Core.Singleton<BattleResults>.Instance.RaidReport = m_context.AttackReport;
			MelriLor.Core.Singleton<WindowFlow>.Instance.Trigger("AllianceRaidResults");
		}
	}

	public void OnJoinRaidPressed()
	{
		m_context.OnJoinRaid();
	}

	#endregion
}
