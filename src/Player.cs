/*
 * Base for both sides of a battle: the turn phases are virtual coroutines, and AttackPhase runs
 * one or two PerformAttack rounds using the subclass's TargetPhase and SelectedTarget. SetupBattle
 * must run first, since it caches the battle, combat, board and flow queue that the attack path
 * uses.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract class Player : MonoBehaviour
{
	public enum Type
	{
		Human,
		Opponent
	}

	protected Board m_board;
	protected Monster m_selectedMonster;

	[SerializeField]
	protected Battle m_battle;
	[SerializeField]
	protected PlayerActivatedSkills m_activatedSkills;
	[SerializeField]
	protected PlayerPassiveSkills m_passiveSkills;
	[SerializeField]
	protected PlayerDefensiveSkills m_defensiveSkills;
	[SerializeField]
	protected Combat m_combat;
	protected BattleFlow m_battleFlow;

	/// <summary>
	/// Default handlers do nothing, so the events can be raised without null checks; the animation
	/// hooks default to returning null.
	/// </summary>
	public System.Action<Player> AttackStarted = (a) => { };
	public System.Action<Player, Monster> AttackFinished = (a, b) => { };
	public System.Action<Player> ActiveSkillStarted = (a) => { };
	public System.Action<Player> ActiveSkillFinished = (a) => { };

	public System.Func<Monster, IEnumerator> StartAttackAnimSeq = (a) => null;
	public System.Func<Monster, IEnumerator> EndAttackAnimSeq = (a) => null;

	public System.Func<Monster, bool, bool, IEnumerator> StartSkillAnimSeq = (a, b, c) => null;
	public System.Func<Monster, IEnumerator> EndSkillAnimSeq = (a) => null;

	public abstract Player.Type PlayerType { get; }
	public bool AttackCanceled { get; private set; }

	public PlayerPassiveSkills PassiveSkills { get { return m_passiveSkills; } }
	public PlayerActivatedSkills ActivatedSkills { get { return m_activatedSkills; } }

	public virtual void ResetBattle()
	{
	}

	public virtual void SetupBattle(Battle battle, Combat combat)
	{
		m_battle = battle;
		m_combat = combat;
		m_board = SceneSingleton<Board>.Instance;
        m_battleFlow = m_battle.GetComponent<BattleFlow>();
	}

	public virtual IEnumerator PickPhase()
	{
		yield break;
	}

	public virtual IEnumerator BoardPhase()
	{
		yield break;
	}

	public virtual IEnumerator AttackPhase()
	{
		// Kept locally because a subclass's TargetPhase may overwrite m_selectedMonster with the
		// target; on cancel it is restored.
		Monster attacker = m_selectedMonster;
		AttackCanceled = false;

		// A monster with DoubleStrike above zero attacks twice, the second strike only if it is
		// still alive; Reset runs only when no strike was canceled.
		if (m_selectedMonster.CombatBehaviours.DoubleStrike > 0)
		{
			yield return PerformAttack();
			if (AttackCanceled)
			{
				m_selectedMonster = attacker;
				yield break;
			}
		}

		if (!attacker.Health.Dead)
		{
			yield return PerformAttack();
			if (AttackCanceled)
			{
				m_selectedMonster = attacker;
				yield break;
			}
		}

		attacker.Attacker.Reset();
	}

	private IEnumerator PerformAttack()
	{
		AttackStarted(this);

		yield return m_battleFlow.ProcessQueue();

		yield return TargetPhase();

		// A null target cancels the attack, which stops AttackPhase.
		if (SelectedTarget == null)
		{
			AttackCanceled = true;
			yield break;
		}

		bool finalBlow = m_combat.PrepareAttack(this, SelectedTarget);

		// On a final blow the attack runs without animation hooks, overkill or AttackFinished,
		// then the flow queue is drained.
		if (finalBlow)
		{
			yield return m_combat.Attack(this, SelectedTarget);

			yield return m_battleFlow.ProcessQueue();

			yield break;
		}

        yield return StartAttackAnimSeq(SelectedTarget);

        yield return m_combat.Attack(this, SelectedTarget);

        yield return EndAttackAnimSeq(SelectedTarget);

		yield return m_battle.ApplyOverkill();
        
        AttackFinished(this, SelectedTarget);		yield return m_battleFlow.ProcessQueue();
	}

	public virtual IEnumerator TargetPhase()
	{
		yield break;
	}

	public virtual IEnumerator SelectTargetForSkill(Skills.SkillBehaviour behaviour)
	{
		yield break;
	}

	public virtual IEnumerator EndTurnPhase()
	{
		yield return m_activatedSkills.TurnEnded();
		yield return m_passiveSkills.TurnEnded();
	}

	public virtual Monster SelectedTarget
	{
		get { return null; }
	}
}
