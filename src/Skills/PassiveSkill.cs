/*
 * Holds one passive skill of a monster: its definition, the SkillBehaviours built from it, and a
 * cooldown that blocks re-triggering. CheckTriggerConditionMatch rolls the trigger chance,
 * compares the condition, raises OnPassiveSkillTriggered and sets AlreadyCast. OnTurnPassed counts
 * turns and clears AlreadyCast once TurnCooldown is reached. Construct must be called before any
 * other member, since SkillBehaviours is null until then.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Skills
{
	public class PassiveSkill : ScriptableObject, ISkill
	{
		public event Action<PassiveSkill> OnPassiveSkillTriggered = delegate { };

		public Monster CastingMonster { get; private set; }
		public Definitions.PassiveSkillDefinition Definition { get; private set; }
		public List<SkillBehaviour> SkillBehaviours { get; private set; }
		public bool AlreadyCast { get; private set; }

		int m_cooldownCount;

		// ----------------------------------------------------------------------------

		public bool Activated
		{
			get
			{
				for (int i = 0; i < SkillBehaviours.Count; ++i)
				{
					if (SkillBehaviours[i].Active)
					{
						return true;
					}
				}
				return false;
			}
		}

		// ----------------------------------------------------------------------------

		public bool CastsPerTurn
		{
			get
			{
				for (int i = 0; i < SkillBehaviours.Count; ++i)
				{
					if (SkillBehaviours[i].Definition.CastsPerTurn)
					{
						return true;
					}
				}
				return false;
			}
		}

		// ----------------------------------------------------------------------------

		public PassiveSkill Construct(Monster monster, Definitions.PassiveSkillDefinition definition)
		{
			CastingMonster = monster;
			Definition = definition;

			SkillBehaviours = new List<SkillBehaviour>();

			// Builds the skillbehaviours associated with this passive skill.
			foreach (Definitions.SkillBehaviourDefinition b in definition.Behaviour)
			{
				SkillBehaviour behaviour = ScriptableObject.CreateInstance<SkillBehaviour>().Construct(monster, b);
				SkillBehaviours.Add(behaviour);
			}

			return this;
		}

		// ----------------------------------------------------------------------------

		public bool Activate()
		{
			return true;
		}

		// ----------------------------------------------------------------------------

		public void TurnCast()
		{
			foreach (SkillBehaviour behaviour in SkillBehaviours)
			{
				behaviour.TurnCast();
			}
		}

		// ----------------------------------------------------------------------------

		void OnDestroy()
		{
			SkillBehaviours.ForEach(b => { Destroy(b); });
			CastingMonster = null;
			Definition = null;
		}

		// ----------------------------------------------------------------------------

		public bool CheckTriggerConditionMatch(string trigger)
		{
			// A dead caster can only match when its condition is on_death.
			bool isDead = !CastingMonster.Health.Alive;
			if (isDead && Definition.TriggerCodition != "on_death")
			{
				return false;
			}

			// Unity's float Range includes both ends, so the roll lies in 0.1..100. A
			// TriggerPercentage of 100 always passes, 30 passes when the roll is at most 30, and 0
			// never passes. The roll is drawn even when the trigger then does not match.
			float triggerChance = UnityEngine.Random.Range(0.1f, 100.0f);
			if (Definition.TriggerPercentage < triggerChance)
			{
                return false;
			}
			
			if (Definition.TriggerCodition == trigger)
			{
				OnPassiveSkillTriggered(this);

				// if the skill is not permanent, set the cast flag and start counting towards being cast again.
				if (Definition.TurnCooldown != 0)
				{
					AlreadyCast = true;
				}

				MM.Log.DebugYellow("{0} passive react to: {1}", CastingMonster.Definition.LocalizedName, trigger);

				return true;
			}

			return false;
		}

		// ----------------------------------------------------------------------------

		public void ResetIterations()
		{
			// Zeroes the turn count without clearing AlreadyCast.
			m_cooldownCount = 0;
		}

		// ----------------------------------------------------------------------------

		public void OnTurnPassed()
		{
			// Example with TurnCooldown 2: after a trigger, the first passed turn sets the count
			// to 1 and the second reaches 2, clearing AlreadyCast so the skill can trigger again.
			if (Definition.TriggerCodition == "permanent" || !AlreadyCast || Definition.TurnCooldown == 0)
			{
				return;
			}

			++m_cooldownCount;
			if (m_cooldownCount >= Definition.TurnCooldown)
			{
				AlreadyCast = false;
				m_cooldownCount = 0;

				MM.Log.DebugYellow("PassiveSkill Reset: {0}", CastingMonster.Definition.LocalizedName);
			}
		}
	}
}
