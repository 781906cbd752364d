/*
 * Runs one monster's attack in a battle. PrepareAttack must be called first: it picks the attacker
 * and the opposing monster list by the player's type. Attack reuses those fields to defocus
 * support monsters, play the attack through a shared effect object and then refocus all monsters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Combat : MonoBehaviour
{
	[SerializeField] private Battle m_battle;

	[SerializeField] PrefabResourceObject m_attackEffectPrefab;
	MonsterAttackEffect m_attackEffect;

	Monster m_attacker;
	List<Monster> m_adverseries;

	void Start()
	{
		// One effect instance is created at start and kept inactive until an attack uses it.
		m_attackEffect = m_attackEffectPrefab.InstantiateAndGetComponent<MonsterAttackEffect>();
		m_attackEffect.gameObject.SetActive(false);
	}

	public bool PrepareAttack(Player player, Monster target)
	{
		if (player.PlayerType == Player.Type.Human)
		{
			m_attacker = m_battle.PlayerMonster;
			m_adverseries = m_battle.OpponentMonsters;
		}
		else
		{
			m_attacker = m_battle.OpponentMonster;
			m_adverseries = m_battle.PlayerMonsters;
		}
		return m_attacker.Attacker.PrepareAttack(target, m_adverseries);
	}

	public IEnumerator Attack(Player player, Monster target)
	{
		yield return new DefocusSupportEffect().Defocus(m_battle, m_attacker, target);

		yield return m_attacker.Attacker.Attack(m_attackEffect, target, m_adverseries);

		yield return new FocusMonstersEffect().Focus(m_battle);
	}


	public IEnumerator FinishCombat()
	{
		return new FocusMonstersEffect().Focus(m_battle);
	}
}
