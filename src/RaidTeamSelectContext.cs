/*
 * Runs the raid crew selection step. Start fills the header with the raid timer, the league
 * number, the two faction banners and the league's monster level cap. It lists all of the player's
 * monsters with the current raid attackers already selected. Each add or remove in the select
 * context updates the Next button. Commit needs at least one monster, asks for confirmation, then
 * sends the selection to the server. Success moves on to opponent select; an expired or invalid
 * raid shows a popup and returns to the hub.
 */
using Definitions;
using MM.Online;
using MM.Online.Models;
using MelriLor.Core;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RaidTeamSelectContext : MonoBehaviour
{
	[HeaderAttribute("UI")]
	[SerializeField] private UberButton NextButton;

	[SerializeField]
	private UnityEngine.UI.Text m_allianceLeagueBannerText;

	[SerializeField]
	private UnityEngine.UI.Text m_raidCapText;

	[SerializeField]
	private TextTimer m_raidTimer;

	[SerializeField]
	private SpriteResourceLoader m_attackerBanner;

	[SerializeField]
	private SpriteResourceLoader m_defenderBanner;

	[SerializeField]
	private NewMonsterSelectContext m_monsterSelect;

	public List<MonsterDefinition> SelectedMonsters
	{ 
		get
		{
			return m_monsterSelect.SelectedMonsters;
		}
	}

	private void OnEnable()
	{
		// Removing new delegates in OnDisable still detaches these handlers, since delegates to
		// the same method on the same target compare equal.
		m_monsterSelect.OnMonsterAdded += new System.Action<MonsterDefinition>(this.SelectedMonstersChanged);
		m_monsterSelect.OnMonsterRemoved += new System.Action<MonsterDefinition>(this.SelectedMonstersChanged);
	}

	private void OnDisable()
	{
		m_monsterSelect.OnMonsterAdded -= new System.Action<MonsterDefinition>(this.SelectedMonstersChanged);
		m_monsterSelect.OnMonsterRemoved -= new System.Action<MonsterDefinition>(this.SelectedMonstersChanged);
	}

	private void Start()
	{
		PlayerStateAlliance allianceState = Singleton<PlayerState>.Instance.Alliance;

		//First update the text information at the top of the window
		m_raidTimer.Expires = allianceState.RaidBattleContext.EndTime;

		int leagueNumber = allianceState.RaidEventContext.CurrentLeague;

		m_allianceLeagueBannerText.text = Singleton<Localization>.Instance.TranslateWithParameter("LEAGUE_NUM", leagueNumber);
		GenericGraphicsManifest man = GameManifest.Instance.GenericGraphicsManifest;
		m_attackerBanner.Resource = man.GetFactionBannerSprite(allianceState.Alliance.FactionType);
		// The defender banner uses the faction from the raid battle context, which is the opposing
		// side, while the attacker banner uses the player's own alliance.
		m_defenderBanner.Resource = man.GetFactionBannerSprite(allianceState.RaidBattleContext.FactionType);

		AllianceDatabase db = (AllianceDatabase)GameManifest.Instance.AllianceDatabase;
		// The league is looked up only for numbers from 1 to LeagueCount; outside that range, the
		// cap text shows "?" instead.
		AllianceLeagueDefinition league = leagueNumber >= 1 && leagueNumber <= db.LeagueCount ? db.GetLeague(leagueNumber) : null;
		m_raidCapText.text = Singleton<Localization>.Instance.TranslateWithParameter("RAID_ATTACK_CAP", league != null ? league.RaidMonsterLevelCap.ToString() : "?");

		PlayerStateMonsters monsters = Singleton<PlayerState>.Instance.Monsters;

		List<MonsterDefinition> raidMonsters = new List<MonsterDefinition>();

		// Only monsters already flagged as raid attackers start selected; the full list is still
		// offered for choice.
		for (int i = 0; i < monsters.Count; i++)
		{
			if (monsters[i].IsRaidAttacker == true)
			{
				raidMonsters.Add(monsters[i]);
			}
		}

		m_monsterSelect.SetMonsters(monsters, true);
		m_monsterSelect.SetSelectedMonsters(raidMonsters);
		m_monsterSelect.PopulateAll();
	}

	public void Commit()
	{
		// With nothing selected, Commit does nothing and no popup appears.
		if (SelectedMonsters.Count < 1)
		{
			return;
		}

		StartCoroutine(ConfirmNextPopup());
	}

	public void SelectedMonstersChanged(MonsterDefinition monster)
	{
		int monsterCount = SelectedMonsters.Count;

		// The Next button is hidden at zero. One or two monsters give the normal style and three
		// give the call-to-press style. Any other count keeps the state it had.
		bool show = monsterCount > 0;

		NextButton.gameObject.SetActive(show);

		if (show)
		{
			switch (monsterCount)
			{
				case 1:
				case 2:
					NextButton.ButtonState = ButtonType.Normal;
					break;
				case 3:
					NextButton.ButtonState = ButtonType.CTP;
					break;
			}
		}
	}

	private IEnumerator ConfirmNextPopup()
	{
		ErrorContext context = new ErrorContext(
			Singleton<Localization>.Instance.Translate("POPUP_CONFIRM_RAID"),
			"ENTER_RAID", "SYN_EDITCREW", ButtonType.CTP, ButtonType.Normal, "ENTER_RAID");

		yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(context);

		// Only Yes continues; the edit-crew answer closes the popup and leaves the selection open
		// for change.
		if (context.Result == ErrorContext.Response.Yes)
		{
			StartCoroutine(CommitTeamSelection());
			yield break;
		}
	}

	private IEnumerator CommitTeamSelection()
	{
		// The blocker and the loading state on the button stay on for the whole request, then are
		// cleared whatever the result.
		SceneSingleton<RequestBlockerScreen>.Instance.Show();

		NextButton.ButtonState = ButtonType.Loading;

		RaidTeamSelect request = Raid.CommitTeamSelection(OnlineHelper.ToServerMonsterList(SelectedMonsters));
		yield return request;

		NextButton.ButtonState = ButtonType.Normal;

		SceneSingleton<RequestBlockerScreen>.Instance.Hide();

		if (request.IsSuccessful)
		{
			Singleton<WindowFlow>.Instance.Trigger("AllianceOpponentSelect");
			yield break;
		}
		else if (request.Status.MMServerError == MM.Online.Error.RaidExpiredOrInvalid)
		{
			ErrorContext context = new ErrorContext(
			Singleton<Localization>.Instance.Translate("SYN_RAIDENDED"),
			"OK", null, ButtonType.CTP, ButtonType.Normal, "SORRY");

			yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(context);

			Singleton<WindowFlow>.Instance.Trigger("AllianceHub");
		}
	}
}
