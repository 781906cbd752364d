/*
 * Turns battle events into passive-skill triggers. It listens to the battle, the battle flow and
 * the scene's SkillBehaviourNotifier, maps each event to one or more trigger-condition strings,
 * and runs each affected monster's passive skills against them. When a skill's condition matches,
 * the trigger coroutine from the owning player's passive-skill component is queued on the battle's
 * BattleFlow. Skill-cast events queue it at the front; attacks, waves, turns and deaths queue it
 * at the back. Death listeners are moved from the old monsters to the new ones around each wave
 * change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PassiveSkillsManager : MonoBehaviour
{
	[SerializeField] Battle m_battle;
	[SerializeField] BattleFlow m_battleFlow;

	/// <summary>
	/// Fetched from the scene singleton in Awake, which Unity runs before the first OnEnable, so
	/// the subscriptions there find it already set.
	/// </summary>
	SkillBehaviourNotifier m_skillBehaviourNotifier;

	// -------------------------------------------------------------------------

	void Awake()
	{
		m_skillBehaviourNotifier = SceneSingleton<SkillBehaviourNotifier>.Instance;
	}

	// -------------------------------------------------------------------------

	void OnEnable()
	{
		m_battle.MonsterAttackFinished += OnMonsterAttacked;
		m_battle.BeforeNewWave += OnBeforeNewWave;
		m_battle.AfterNewWave += OnAfterNewWave;

		m_battleFlow.PlayerPickPhase += OnPlayerPickPhase;
		m_battleFlow.MonsterPicked += OnMonsterPicked;

		m_skillBehaviourNotifier.CastingHeal += OnCastingHeal;
		m_skillBehaviourNotifier.CastingDamage += OnCastingDamage;
		m_skillBehaviourNotifier.CastingShroud += OnCastingShroud;
		m_skillBehaviourNotifier.CastingSilence += OnCastingSilence;
		m_skillBehaviourNotifier.CastingTaunt += OnCastingTaunt;
		m_skillBehaviourNotifier.CastingTrap += OnCastingTrap;
		m_skillBehaviourNotifier.CastingEvade += OnCastingEvade;
		m_skillBehaviourNotifier.CastingEnrage += OnCastingEnrage;
		m_skillBehaviourNotifier.CastingStealth += OnCastingStealth;
		m_skillBehaviourNotifier.CastingCleave += OnCastingCleave;
	}

	// -------------------------------------------------------------------------

	void OnDisable()
	{
		// Each source is null-checked before unsubscribing, because a destroyed Unity object
		// compares equal to null and these can be gone when the scene is torn down.
		if (m_battle != null)
		{
			m_battle.MonsterAttackFinished -= OnMonsterAttacked;
			m_battle.BeforeNewWave -= OnBeforeNewWave;
			m_battle.AfterNewWave -= OnAfterNewWave;
		}

		if (m_battleFlow != null)
		{
			m_battleFlow.PlayerPickPhase -= OnPlayerPickPhase;
			m_battleFlow.MonsterPicked -= OnMonsterPicked;
		}

		if (m_skillBehaviourNotifier != null)
		{
			m_skillBehaviourNotifier.CastingHeal -= OnCastingHeal;
			m_skillBehaviourNotifier.CastingDamage -= OnCastingDamage;
			m_skillBehaviourNotifier.CastingShroud -= OnCastingShroud;
			m_skillBehaviourNotifier.CastingSilence -= OnCastingSilence;
			m_skillBehaviourNotifier.CastingTaunt -= OnCastingTaunt;
			m_skillBehaviourNotifier.CastingTrap -= OnCastingTrap;
			m_skillBehaviourNotifier.CastingEvade -= OnCastingEvade;
			m_skillBehaviourNotifier.CastingEnrage -= OnCastingEnrage;
			m_skillBehaviourNotifier.CastingStealth -= OnCastingStealth;
			m_skillBehaviourNotifier.CastingCleave -= OnCastingCleave;
		}
	}

	// ------------------------------------------------------------------------------

	void OnBeforeNewWave(Battle battle, bool firstWave)
	{
		// Unhooks OnDeath from the monsters of the wave that is ending, before they are replaced;
		// OnAfterNewWave hooks the new ones.
		RemoveDeathListener(battle);
	}

	// ------------------------------------------------------------------------------

	void OnAfterNewWave(Battle battle, bool firstWave)
	{
		AddDeathListener(battle);

		// Start-of-battle triggers run for the player's monsters only on the first wave, but for
		// the opponent's monsters after every wave. A first wave therefore fires raid_perks,
		// start_of_battle and boost before start_of_wave.
		if (firstWave)
		{
			CheckStartOfBatle(battle.PlayerMonsters);
		}
		CheckStartOfBatle(battle.OpponentMonsters);

		CheckStartOfWave(battle.PlayerMonsters);
		CheckStartOfWave(battle.OpponentMonsters);
	}

	// ------------------------------------------------------------------------------

	void CheckStartOfWave(List<Monster> monsters)
	{
		for (int i = 0; i < monsters.Count; ++i)
		{
			CheckTriggerCondition(monsters[i].PassiveSkills, "start_of_wave", false);
		}
	}

	// ------------------------------------------------------------------------------

	void CheckStartOfBatle(List<Monster> monsters)
	{
		for (int i = 0; i < monsters.Count; ++i)
		{
			CheckTriggerCondition(monsters[i].PassiveSkills, "raid_perks", false);
			CheckTriggerCondition(monsters[i].PassiveSkills, "start_of_battle", false);
			CheckTriggerCondition(monsters[i].PassiveSkills, "boost", false);
		}
	}

	// ------------------------------------------------------------------------------

	void CheckStartOfTurnAndHealth(List<Monster> monsters)
	{
		for (int i = 0; i < monsters.Count; ++i)
		{
			CheckTriggerCondition(monsters[i].PassiveSkills, "start_of_turn", false);

			// The thresholds use strict comparisons and are independent, so one monster can match
			// several. At 0.2 both less-than conditions fire, at 0.8 both more-than conditions
			// fire, and at exactly 0.5 neither 50 condition fires.
			if (monsters[i].Health.Percentage < 0.25f)
			{
				CheckTriggerCondition(monsters[i].PassiveSkills, "health_less_than_25", false);
			}

			if (monsters[i].Health.Percentage < 0.5f)
			{
				CheckTriggerCondition(monsters[i].PassiveSkills, "health_less_than_50", false);
			}

			if (monsters[i].Health.Percentage > 0.5f)
			{
				CheckTriggerCondition(monsters[i].PassiveSkills, "health_more_than_50", false);
			}

			if (monsters[i].Health.Percentage > 0.75f)
			{
				CheckTriggerCondition(monsters[i].PassiveSkills, "health_more_than_75", false);
			}
		}
	}

	// -------------------------------------------------------------------------

	void AddDeathListener(Battle battle)
	{
		// Hooks both the attacking and the defending lists; RemoveDeathListener unhooks the same
		// two lists.
		battle.AttackingMonsters.ForEach(delegate(Monster m) { m.Death += OnDeath; });
		battle.DefendingMonsters.ForEach(delegate(Monster m) { m.Death += OnDeath; });
	}

	// -------------------------------------------------------------------------

	void RemoveDeathListener(Battle battle)
	{
		battle.AttackingMonsters.ForEach(delegate(Monster m) { m.Death -= OnDeath; });
		battle.DefendingMonsters.ForEach(delegate(Monster m) { m.Death -= OnDeath; });
	}

	// -------------------------------------------------------------------------

	void OnDeath(Monster monster)
	{
		// Unsubscribes first, so a further Death raise on this monster does not reach the handler
		// unless AddDeathListener hooks it again. A dead caster's skills can only match on_death.
		monster.Death -= OnDeath;
		CheckTriggerCondition(monster.PassiveSkills, "on_death", false);
	}

	// -------------------------------------------------------------------------

	void OnMonsterAttacked(Monster from, Monster target, bool wasCritical)
	{
		// A basic attack also fires on_casting_damage and on_damaged, the same pair
		// OnCastingDamage uses, but queued last instead of first. Critical hits add on_critical
		// and on_receiving_critical.
		CheckTriggerCondition(from.PassiveSkills, "on_attack", false);
		CheckTriggerCondition(target.PassiveSkills, "on_attacked", false);

		CheckTriggerCondition(from.PassiveSkills, "on_casting_damage", false);
		CheckTriggerCondition(target.PassiveSkills, "on_damaged", false);

		if (wasCritical)
		{
			CheckTriggerCondition(from.PassiveSkills, "on_critical", false);
			CheckTriggerCondition(target.PassiveSkills, "on_receiving_critical", false);
		}

		CheckVersing(from, target);
	}

	// -------------------------------------------------------------------------

	void CheckVersing(Monster from, Monster target)
	{
		// Builds element-specific conditions by appending the lowercased element name: the
		// attacker matches versing_on_attacking_ plus the target's element, the target matches
		// versing_on_attacked_ plus the attacker's.
		string condition = null;
		condition = "versing_on_attacking_" + target.Element.ToString().ToLower();
		CheckTriggerCondition(from.PassiveSkills, condition, false);

		condition = "versing_on_attacked_" + from.Element.ToString().ToLower();
		CheckTriggerCondition(target.PassiveSkills, condition, false);
	}

	// -------------------------------------------------------------------------

	void CheckActivatedMonsterTrigger(Monster monster, List<Monster> monsters)
	{
		// The picked monster is tested with Unity's object truth check. When it is absent, no
		// active trigger fires, and every non-null monster in the list gets inactive because
		// ReferenceEquals against null is false.
		if (monster)
		{
			CheckTriggerCondition(monster.PassiveSkills, "active", false);
		}

		for (int i = 0; i < monsters.Count; ++i)
		{
			var current = monsters[i];
			bool isNotActivatedMonster = !object.ReferenceEquals(current, monster);
			if (isNotActivatedMonster)
			{
				CheckTriggerCondition(current.PassiveSkills, "inactive", false);
			}
		}
	}

	// -------------------------------------------------------------------------

	void OnMonsterPicked(Player player)
	{
		switch (player.PlayerType)
		{
			case Player.Type.Human:
			{
				CheckActivatedMonsterTrigger(m_battle.PlayerMonster, m_battle.PlayerMonsters);
			}
			break;
			case Player.Type.Opponent:
			{
				CheckActivatedMonsterTrigger(m_battle.OpponentMonster, m_battle.OpponentMonsters);
			}
			break;
		}
	}

	// -------------------------------------------------------------------------

	void OnPlayerPickPhase(Player player)
	{
		// Only the side whose pick phase starts gets its start_of_turn and health checks.
		switch (player.PlayerType)
		{
			case Player.Type.Human:
				{
					CheckStartOfTurnAndHealth(m_battle.PlayerMonsters);
				}
				break;

			case Player.Type.Opponent:
				{
					CheckStartOfTurnAndHealth(m_battle.OpponentMonsters);

				}
				break;
		}
	}

	// -------------------------------------------------------------------------

	void OnCastingHeal(Monster from, Monster target)
	{
		// Skill-cast handlers pass queueFirst true, so their passive triggers run ahead of
		// anything already waiting in the BattleFlow queue.
		CheckTriggerCondition(from.PassiveSkills, "on_casting_heal", true);
		CheckTriggerCondition(target.PassiveSkills, "on_healed", true);
	}

	// -------------------------------------------------------------------------

	void OnCastingDamage(Monster from, Monster target)
	{
		CheckTriggerCondition(from.PassiveSkills, "on_casting_damage", true);
		CheckTriggerCondition(target.PassiveSkills, "on_damaged", true);
	}

	// -------------------------------------------------------------------------

	void OnCastingShroud(Monster from, Monster target)
	{
		CheckTriggerCondition(from.PassiveSkills, "on_casting_shroud", true);
		CheckTriggerCondition(target.PassiveSkills, "on_shrouded", true);
	}

	// -------------------------------------------------------------------------

	void OnCastingSilence(Monster from, Monster target)
	{
		CheckTriggerCondition(from.PassiveSkills, "on_casting_silence", true);
		CheckTriggerCondition(target.PassiveSkills, "on_silenced", true);
	}

	// -------------------------------------------------------------------------

	void OnCastingTaunt(Monster from, Monster target)
	{
		CheckTriggerCondition(from.PassiveSkills, "on_casting_taunt", true);
		CheckTriggerCondition(target.PassiveSkills, "on_taunted", true);

		// The taunt target's side decides which team is checked; any PlayerType other than Human
		// picks the opponent team.
		if (target.PlayerType == Player.Type.Human)
		{
			CheckOnProtectedByTaunt(m_battle.PlayerMonsters);
		}
		else
		{
			CheckOnProtectedByTaunt(m_battle.OpponentMonsters);
		}
	}

	// -------------------------------------------------------------------------

	void CheckOnProtectedByTaunt(List<Monster> monsters)
	{
		for (int i = 0; i < monsters.Count; ++i)
		{
			// Only monsters that are neither taunted nor dead receive on_protected_by_taunt.
			bool canBeTargetted = !monsters[i].CombatBehaviours.Taunted && !monsters[i].Health.Dead;
			if (canBeTargetted)
			{
				CheckTriggerCondition(monsters[i].PassiveSkills, "on_protected_by_taunt", true);
			}
		}
	}

	// -------------------------------------------------------------------------

	void OnCastingTrap(Monster from, Monster target)
	{
		CheckTriggerCondition(from.PassiveSkills, "on_casting_trap", true);
		CheckTriggerCondition(target.PassiveSkills, "on_trapped", true);
	}

	// -------------------------------------------------------------------------

	void OnCastingEvade(Monster from, Monster target)
	{
		CheckTriggerCondition(from.PassiveSkills, "on_casting_evade", true);
		CheckTriggerCondition(target.PassiveSkills, "on_evaded", true);
	}

	// -------------------------------------------------------------------------

	void OnCastingEnrage(Monster from, Monster target)
	{
		CheckTriggerCondition(from.PassiveSkills, "on_casting_enrage", true);
		CheckTriggerCondition(target.PassiveSkills, "on_enraged", true);
	}

	// -------------------------------------------------------------------------

	void OnCastingStealth(Monster from, Monster target)
	{
		CheckTriggerCondition(from.PassiveSkills, "on_casting_stealth", true);
		CheckTriggerCondition(target.PassiveSkills, "on_stealthed", true);
	}

	// -------------------------------------------------------------------------

	void OnCastingCleave(Monster from, Monster target)
   {
    	// Unlike the other cast handlers, cleave queues last and fires both the damage and the
    	// attack pairs, as OnMonsterAttacked does for a basic hit minus the critical and versing
    	// checks.
    	CheckTriggerCondition(from.PassiveSkills, "on_casting_damage", false);
    	CheckTriggerCondition(target.PassiveSkills, "on_damaged", false);

    	CheckTriggerCondition(from.PassiveSkills, "on_attack", false);
    	CheckTriggerCondition(target.PassiveSkills, "on_attacked", false);
   }

   // -------------------------------------------------------------------------

	void CheckTriggerCondition(List<Skills.PassiveSkill> passiveSkills, string condition, bool queueFirst)
	{
		for (int i = 0; i < passiveSkills.Count; ++i)
		{
			DoCheckTriggerCondition(passiveSkills[i], condition, queueFirst);
		}
	}

	// -------------------------------------------------------------------------

	void DoCheckTriggerCondition(Skills.PassiveSkill skill, string condition, bool queueFirst)
	{
		// A skill still cooling down is skipped before the match check, so it neither rolls its
		// trigger chance nor raises its triggered event. The match check itself raises that event
		// and sets the cooldown flag.
		bool skillNotCast = skill != null && !skill.AlreadyCast;
		if (skillNotCast && skill.CheckTriggerConditionMatch(condition))
		{
			// The coroutine comes from the player owning the caster: Human maps to PlayerOne,
			// every other type to PlayerTwo. It is only enqueued here, so the skill takes effect
			// when BattleFlow reaches it.
			BattleFlow flow              = m_battle.GetComponent<BattleFlow>();
			Player player              = skill.CastingMonster.PlayerType == Player.Type.Human ? m_battle.PlayerOne : m_battle.PlayerTwo;
			System.Collections.IEnumerator waiter = player.PassiveSkills.TriggerPassiveSkill(skill);

			if (queueFirst)
			{
				flow.EnqueueFirst(waiter);
			}
			else
			{
				flow.EnqueueLast(waiter);
			}
		}
	}
}
