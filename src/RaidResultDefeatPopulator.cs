/*
 * Fills the defeat and out-of-time panels when enabled. It reads Results, RaidBattleState and
 * PlayerMonsters from the results screen, so that screen must have taken its battle-result branch
 * first. It writes the opponent name into both labels, the formatted material contributed, and the
 * player's monsters into the crew display.
 */
using Definitions;
using MM.Online.Models;
using MelriLor.Core;
using System.Collections.Generic;
using UnityEngine;

public class RaidResultDefeatPopulator : MonoBehaviour
{
	[SerializeField]
	private AllianceRaidResultsScreen m_resultsScreen;

	[SerializeField]
	private UnityEngine.UI.Text m_defeatedOpponentName;

	[SerializeField]
	private UnityEngine.UI.Text m_outOfTimeOpponentName;

	[SerializeField]
	private UnityEngine.UI.Text m_arcContributed;

	[SerializeField]
	private NewMonsterSelectContext m_monsterContext;

	private void OnEnable()
	{
		Populate();
	}

	private void Populate()
	{
		ServerRaidBattleResult report = m_resultsScreen.Results;
		RaidBattle raidState = m_resultsScreen.RaidBattleState;

		m_defeatedOpponentName.SetText("SYN_DEFEATED", raidState.OpponentName);
		m_outOfTimeOpponentName.SetText("SYN_DEFEATED", raidState.OpponentName);

		m_arcContributed.text = LocalizationUtils.FormatNumber(report.MaterialContributed);

		List<MonsterDefinition> monsters = m_resultsScreen.PlayerMonsters;

		m_monsterContext.SetMonsters(monsters);
		m_monsterContext.PopulateAll();
	}
}
