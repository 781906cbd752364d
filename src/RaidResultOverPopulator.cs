/*
 * Fills the raid-over summary from the results screen's RaidAttackReport. The results screen sets
 * this report only when BattleResults carries one. The panel shows enemies defeated out of the
 * total, stash stolen, contributions, enemy name and level, and the league. It then matches each
 * server monster that gained experience to the player's own monster by identifier. Matched
 * monsters are drawn in the team panel, and each portrait gets its pre-level-up info. A coroutine
 * then plays the level-up animations one after another, with a delay between each.
 */
using Definitions;
using MM.Online;
using MM.Online.Models;
using MelriLor.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RaidResultOverPopulator : MonoBehaviour
{
	[SerializeField]
	private AllianceRaidResultsScreen m_resultsScreen;

	[SerializeField]
	private UnityEngine.UI.Text m_defeatedOponnents;
	[SerializeField]
	private UnityEngine.UI.Text m_totalStolen;

	[SerializeField]
	private UnityEngine.UI.Text m_allianceName;
	[SerializeField]
	private UnityEngine.UI.Text m_league;

	[SerializeField]
	private UnityEngine.UI.Text m_enemySyndicateName;
	[SerializeField]
	private UnityEngine.UI.Text m_enemySyndicateLevel;

	[SerializeField]
	private UnityEngine.UI.Text m_playerContribution;

	[SerializeField]
	private UnityEngine.UI.Text m_topPlayerName;
	[SerializeField]
	private UnityEngine.UI.Text m_topPlayerContribution;

	[SerializeField]
	private GameObject m_topRaiderContainer;
	[SerializeField]
	private GameObject m_yourContributionContainer;
	[SerializeField]
	private GameObject m_teamContainer;

	[SerializeField]
	private NewMonsterSelectContext m_monsterContext;

	[SerializeField]
	private NewMonsterSelectPopulator m_monsterPopulator;

	[SerializeField]
	private float m_initialDelay = 0.5f;

	private List<MonsterDefinition> m_monsters = new List<MonsterDefinition>();

	private void OnEnable()
	{
		m_monsters = new List<MonsterDefinition>();
		Populate();
	}

	private void Populate()
	{
		AllianceRaidAttackReport report = m_resultsScreen.RaidAttackReport;

		// For example, 3 defeated of 5 enemies reads "3 / 5".
		m_defeatedOponnents.text = string.Format("{0} / {1}", report.EnemiesDefeated, report.TotalEnemies);
		m_totalStolen.text = LocalizationUtils.FormatNumber(report.StashStolen);
		m_playerContribution.text = LocalizationUtils.FormatNumber(report.PlayerContribution);

		m_enemySyndicateName.text = report.EnemyName;
		m_enemySyndicateLevel.text = LocalizationUtils.FormatNumber(report.EnemyLevel);

		m_league.UpdateParameters(report.LeagueNum);

		m_topPlayerName.text = string.Format("({0})", report.TopPlayerName);
		m_topPlayerContribution.text = LocalizationUtils.FormatNumber(report.TopPlayerContribution);

		m_monsters.Clear();

		// Server monsters with no local monster of the same Id are skipped, so m_monsters can be
		// shorter than MonstersExperienceGained.
		for (int i = 0; i < report.MonstersExperienceGained.Count; i++)
		{
			ServerMonster sMonster = report.MonstersExperienceGained[i].Monster;
			MonsterDefinition monster = Singleton<PlayerState>.Instance.Monsters.Find((m) =>
			{
				return (m.Identifier == sMonster.Id);
			});

			if (monster != null)
			{
				m_monsters.Add(monster);
			}
		}

		List<MonsterLevelInfo> levelInfos = new List<MonsterLevelInfo>();

		// The team panel is hidden when no server monster matched a local one.
		m_teamContainer.SetActive(m_monsters.Count > 0);
		/*We're getting MM server defined monsters here and not the monstes that the player selected. This is so that we can only update those monsters that the server says got xp and not all monsters that the player might have selected.*/

		//Populate the monsters that we've got data for from the server
		if (m_monsters.Count > 0)
		{
			m_monsterContext.SetMonsters(m_monsters);
			m_monsterContext.PopulateAll();
		}

		for (int i = 0; i < m_monsters.Count; i++)
		{
			// Each level info is built before the experience is applied, so the portrait can start
			// from the old level and animate up by the amount gained.
			MonsterLevelInfo info = ExperienceHelper.GetPreLevelUpInfo(m_monsters[i], (int)report.MonstersExperienceGained[i].ExperienceGained);
			MonsterPortrait portrait = m_monsterPopulator.PortraitHolders[i].Portrait;
			portrait.SetLevelInfo(info);
			levelInfos.Add(info);
		}

		// With no enemies or no top contribution, there is nothing to rank, so both contribution
		// panels are hidden.
		if (report.TotalEnemies <= 0 || report.TopPlayerContribution <= 0)
		{
			//Toggle off the raider containers
			m_topRaiderContainer.SetActive(false);
			m_yourContributionContainer.SetActive(false);
		}
		else
		{
			m_topRaiderContainer.SetActive(true);
			m_yourContributionContainer.SetActive(true);
		}

		StartCoroutine(DisplayMonsterExperience(m_monsters, report, levelInfos));
	}

	/// <summary>
	/// Waits m_initialDelay, then starts each portrait's animation as its own coroutine and waits
	/// again. The animations therefore overlap in a staggered way: with 0.5 seconds and three
	/// monsters, they begin at 0.5, 1.0 and 1.5 seconds.
	/// </summary>
	private IEnumerator DisplayMonsterExperience(List<MonsterDefinition> definitions, AllianceRaidAttackReport report, List<MonsterLevelInfo> levelInfos)
	{
		yield return new WaitForSeconds(m_initialDelay);

		// This loops over levelInfos, which only has one entry per
		// matched monster.
		for (int i = 0; i < levelInfos.Count; i++)
		{
			MonsterPortrait portrait = m_monsterPopulator.PortraitHolders[i].Portrait;
			StartCoroutine(portrait.PlayLevelUpAnim(levelInfos[i], report.MonstersExperienceGained[i].ExperienceGained));
			yield return new WaitForSeconds(m_initialDelay);
		}
	}
}
