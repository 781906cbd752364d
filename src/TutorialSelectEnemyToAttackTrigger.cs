/*
 * Tutorial hook for the second battle. If NUF.SecondBattle() holds when the component is enabled,
 * starting an attack runs the select-attacker step on the enemy cards container. Choosing a
 * monster to attack then finishes the tutorial view and destroys this trigger, so it runs once.
 */
using UnityEngine;

public class TutorialSelectEnemyToAttackTrigger : MonoBehaviour
{
	[SerializeField]
	private HumanPlayer m_player;
	[SerializeField]
	private TutorialStepSelectAttacker m_secondBattle;
	[SerializeField]
	private Transform m_enemyCardsContainer;

	private void OnEnable()
	{
		// The subscription is decided at enable time; the check in OnAttackStarted repeats it when
		// the event fires.
		if (NUF.SecondBattle())
		{
			m_player.AttackStarted += OnAttackStarted;
			m_player.MonsterToAttackSelected += OnMonsterToAttackSelected;
		}
	}


	private void OnDisable()
	{
		// Removing a handler that was never added does nothing, so this is unconditional.
		m_player.AttackStarted -= OnAttackStarted;
		m_player.MonsterToAttackSelected -= OnMonsterToAttackSelected;
	}

	private void OnAttackStarted(Player player)
	{
		if (NUF.SecondBattle())
		{
			TutorialManager.ExecuteStep(m_enemyCardsContainer, m_secondBattle);
		}
	}

	private void OnMonsterToAttackSelected(Monster monster)
	{
		TutorialView.Instance.Finish();
		Destroy(gameObject);
	}
}
