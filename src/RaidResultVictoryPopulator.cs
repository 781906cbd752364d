/*
 * Fills the victory panel from the results screen's battle result and raid state. It shows the
 * defeated opponent's name, material stolen and bonus, and premium and soft currency rewards.
 * Every amount is written to its text, but the bonus and currency containers are shown only when
 * their amount is above zero. A zero premium reward, for example, hides its row entirely.
 */
using MM.Online.Models;
using MelriLor.Core;
using UnityEngine;

public class RaidResultVictoryPopulator : MonoBehaviour
{
	[SerializeField]
	private AllianceRaidResultsScreen m_resultsScreen;

	[SerializeField]
	private UnityEngine.UI.Text m_opponentName;
	[SerializeField]
	private UnityEngine.UI.Text m_arcReward;
	[SerializeField]
	private UnityEngine.UI.Text m_arcBonus;
	[SerializeField]
	private UnityEngine.UI.Text m_premiumCurrencyReward;
	[SerializeField]
	private UnityEngine.UI.Text m_softCurrencyReward;

	[SerializeField]
	private GameObject m_premiumCurrencyContainer;
	[SerializeField]
	private GameObject m_softCurrencyContainer;
	[SerializeField]
	private GameObject m_arcBonusContainer;

	private void OnEnable()
	{
		Populate();
	}

	private void Populate()
	{
		// Results and RaidBattleState are set only in the results screen's non-report branch, so
		// this panel needs that branch to have run first.
		ServerRaidBattleResult report = m_resultsScreen.Results;
		RaidBattle raidState = m_resultsScreen.RaidBattleState;

		m_opponentName.SetText("SYN_YOUDEFEATED", raidState.OpponentName);

		m_arcReward.text = LocalizationUtils.FormatNumber(report.MaterialStolen);
		m_arcBonus.text = LocalizationUtils.FormatNumber(report.MaterialBonus);
		m_premiumCurrencyReward.text = LocalizationUtils.FormatNumber(report.PremiumCurrencyRewarded);
		m_softCurrencyReward.text = LocalizationUtils.FormatNumber(report.SoftCurrencyRewarded);

		m_premiumCurrencyContainer.SetActive(report.PremiumCurrencyRewarded > 0);
		m_softCurrencyContainer.SetActive(report.SoftCurrencyRewarded > 0);
		m_arcBonusContainer.SetActive(report.MaterialBonus > 0);
	}
}
