/*
 * Lets the player pick the monsters that defend their alliance during raids, and sends the chosen
 * team to the server. On enable it shows the current raid league and that league's monster level
 * cap. It then fills m_monsterSelectContext with all owned monsters and pre-selects the current
 * defenders in defence order. Add and remove events from that context only set m_changedCrew.
 * OnConfirm then either closes the window at once, or asks for confirmation and posts the
 * context's selection through ConfirmLoadOutSelection.
 */
using MelriLor;
using MelriLor.Core;
using System.Collections.Generic;
using MM.Online;
using UnityEngine;
using MM.Online.Requests;
using MM.Online.Models;
using System.Linq;
using UnityEngine.UI;

/// <summary>
/// Player alliance defense team UI component.
/// </summary>
public class AllianceDefenseEditScreen : MonoBehaviour
{
	[Header("UI")]
	[SerializeField] private WindowScene m_windowContext;
	[SerializeField] private NewMonsterSelectContext m_monsterSelectContext;
	[SerializeField] private UberButton m_confirmButton;
	[SerializeField] private Text m_leagueText;
	[SerializeField] private Text m_capText;

	private AllianceService m_allianceService;
	
	/// <summary>
	/// Count of allowed player monsters
	/// </summary>
	public int PlayerMonsterCount = 3;

	/// <summary>
	/// Reset on each enable and set by any add or remove. Adding a monster and then removing it
	/// still leaves this true, so the confirmation popup appears even when the team ends up as it
	/// was.
	/// </summary>
	private bool m_changedCrew;

	/// <summary>
	/// The current defenders, handed to the select context as its starting selection and rebuilt on
	/// every enable.
	/// </summary>
	private List<Definitions.MonsterDefinition> m_selectedMonsters = new List<Definitions.MonsterDefinition>();

	private void OnEnable()
	{
		m_changedCrew = false;

		StartCoroutine(PopulateScreen());
	}

	/// <summary>
	/// Fetch defense data and populate the ui.
	/// </summary>
	System.Collections.IEnumerator PopulateScreen()
	{
		int league = Singleton<PlayerState>.Instance.Alliance.RaidEventContext.CurrentLeague;
		m_leagueText.UpdateParameters(league);

		AllianceDatabase allianceDatabase = (AllianceDatabase)GameManifest.Instance.AllianceDatabase;
		// Only leagues 1 to LeagueCount are looked up. League 0, or a league above the count,
		// gives no definition, and the cap text then shows "?".
		Definitions.AllianceLeagueDefinition leagueCap = league >= 1 && league <= allianceDatabase.LeagueCount ? allianceDatabase.GetLeague(league) : null;
		m_capText.UpdateParameters(leagueCap != null ? leagueCap.RaidMonsterLevelCap.ToString() : "?");

		// The league and cap texts are set before this wait, so they appear at once, while the
		// monster list is built only after the end of the current frame.
		yield return new WaitForEndOfFrame();

		m_allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();
		PlayerStateAlliance allianceState = Singleton<PlayerState>.Instance.Alliance;

		var userService = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.UserService>();
		long playerID	= 0;
		if (userService.CurrentUser != null) 
		{
			playerID = userService.CurrentUser.FenbeLioID;
		}

		m_selectedMonsters.Clear();
		PlayerStateMonsters monsterState = Singleton<PlayerState>.Instance.Monsters;

		// Defenders are the owned monsters flagged IsRaidDefender. Sorting by RaidDefenseOrder
		// turns orders 2, 0, 1 into 0, 1, 2, which is the order the selection starts in.
		List<Definitions.MonsterDefinition> defenders = Singleton<PlayerState>.Instance.Monsters.FindAll(m => m.IsRaidDefender == true);

		defenders = defenders.OrderBy(m => m.RaidDefenseOrder).ToList();

		m_selectedMonsters.AddRange(defenders);

		// All owned monsters are offered, with the defenders marked as selected, before the list
		// is drawn.
		m_monsterSelectContext.SetMonsters(Singleton<PlayerState>.Instance.Monsters, true);
		m_monsterSelectContext.SetSelectedMonsters(m_selectedMonsters);
		m_monsterSelectContext.PopulateAll();

		// The handlers attach only after the starting selection is applied, so events raised while
		// it is being set up do not mark the crew as changed.
		m_monsterSelectContext.OnMonsterAdded += MonsterChanged;
		m_monsterSelectContext.OnMonsterRemoved += MonsterChanged;
	}

	/// <summary>
	/// Detaches the handlers added in PopulateScreen, so re-enabling the screen does not add a
	/// second subscription.
	/// </summary>
	private void OnDisable()
	{
		m_monsterSelectContext.OnMonsterAdded -= MonsterChanged;
		m_monsterSelectContext.OnMonsterRemoved -= MonsterChanged;
	}

	/// <summary>
	/// Confirm the selection of the new defence team.
	/// </summary>
	public void OnConfirm()
	{
		// If nothing was added or removed since enable, the window closes with no popup and no
		// server call.
		if (m_changedCrew)
		{
			StartCoroutine(ConfirmLoadOutPopup());
		}
		else
		{
			m_windowContext.WindowFlow.Trigger("Apply");
		}
	}

	/// <summary>
	/// Send confirmed defense team to the server and handle the response.
	/// </summary>
	System.Collections.IEnumerator ConfirmLoadOutSelection(List<Definitions.MonsterDefinition> selection)
	{
		RequestBlockerScreen.Instance.Show();
		m_confirmButton.ButtonState = ButtonType.Loading;

		ConfirmUserDefenseTeam request = AllianceRequest.ConfirmDefenseSelection(selection);
		yield return request;

		// The loading state and blocker are undone before the result is checked, so the button is
		// usable again on both success and failure.
		m_confirmButton.ButtonState = ButtonType.Normal;
		RequestBlockerScreen.Instance.Hide();

		if (request.IsSuccessful)
		{
			// Player state is told the alliance info changed before the window closes.
			Singleton<PlayerState>.Instance.Alliance.AllianceInfoUpdated();
			m_windowContext.WindowFlow.Trigger("Apply");
		}
		else
		{
			//Confirm team failed.

			var refreshContext = new ErrorContext(
				Singleton<Localization>.Instance.Translate("NO_SAVE_SYN_ATTACKED_MSG"),
				"OK",
				string.Empty,
				ButtonType.CTP,
				ButtonType.None,
				"ERROR");

			// Accepting the error popup still closes the window; any other result leaves the
			// screen open with the unsaved selection.
			yield return ErrorPopup.Instance.ShowAndWait(refreshContext);
			if (refreshContext.Result == ErrorContext.OptionResult.Accept)
			{
				m_windowContext.WindowFlow.Trigger("Apply");
			}
		}
	}

	/// <summary>
	/// Pop up a confirmation popup.
	/// </summary>
	System.Collections.IEnumerator ConfirmLoadOutPopup()
	{
		string message = Singleton<Localization>.Instance.Translate("POPUP_CONFIRM_TEAM");
		ErrorContext messageInfo = new ErrorContext(message, "OK", "SYN_EDITCREW", ButtonType.CTP, ButtonType.Normal, "ARE_YOU_SURE");

		yield return ErrorPopup.Instance.ShowAndWait(messageInfo);

		switch (messageInfo.Result)
		{
			case ErrorContext.OptionResult.Accept:
				// The team sent is the select context's current selection, not m_selectedMonsters
				// as it was set on enable.
				StartCoroutine(ConfirmLoadOutSelection(m_monsterSelectContext.SelectedMonsters));
				break;
			// Rejecting leaves the screen open for more editing.
			case ErrorContext.OptionResult.Reject:
				break;

		}
	}

	private void MonsterChanged(Definitions.MonsterDefinition definition)
	{
		m_changedCrew = true;
	}
}
