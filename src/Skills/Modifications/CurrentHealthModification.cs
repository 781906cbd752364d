/*
 * Heals or damages the target depending on the sign of the resolved value. A non-negative value
 * heals a living target. A negative value is reduced by evasion, scaled by the element matchup,
 * dealt as spell damage using its absolute value, and then checked for overkill. Both paths can
 * notify passive skill triggers. Remove does nothing because the change is immediate.
 */
using UnityEngine;
using Skills.Modifications;
using MelriLor.Core;

namespace Skills.Modifications
{
	public class CurrentHealthModification : SkillModification
	{
		protected override void Apply()
		{
			float multiplier = Behaviour.Definition.CurrentHealthAffector.Multiplier;
			
			float value;
			
			if (Behaviour.Definition.CurrentHealthAffector.UseTargetsStat)
			{
				value = Behaviour.Definition.CurrentHealthAffector.Resolver.GetValue(m_target) * multiplier;
			}
			else
			{
				value = Behaviour.Definition.CurrentHealthAffector.Resolver.GetValue(Behaviour.CastingMonster) * multiplier;
			}

			// Unity's Mathf.Sign returns 1 for zero, so a value of 0 takes the heal branch and
			// heals by 0.
			if (Mathf.Sign(value) == 1)
			{
				MM.Log.DebugGreen("Healing: {0} + {1}", m_target.Definition.LocalizedName, value );
				if (m_target.Health.Alive)
				{
					m_target.Health.Heal(value);
					
					if (!m_behaviour.IgnorePassiveSkillTriggers)
					{
						SceneSingleton<SkillBehaviourNotifier>.Instance.InvokeCastingHeal(Behaviour.CastingMonster, m_target);
					}	
				}
			}
			else
			{
				if (m_target.CombatBehaviours.Evading > 0)
				{
					Log.Debug("Evading: {0}", m_target.EvadingReductionMultiplier);
					// The value stays negative through both multipliers. For example, -10 with
					// evasion 0.5 and element 2 becomes -10 and is dealt as 10 damage.
					value *= m_target.EvadingReductionMultiplier;
				}
				
				Log.Debug("Magic Damage Before Element Comparison : {0}", value);
				value *= Behaviour.CastingMonster.Element.Multiplier(m_target.Element);
				
				if(DebugScreen.DamageIsReduced)
				{
					// This flag replaces the computed amount with 1, so the hit deals 1 damage.
					value = 1;	
				}
				
				MM.Log.DebugGreen("Nuking: {0} + {1}", m_target.Definition.LocalizedName, value );
				
				m_target.SpellDamage(Behaviour.CastingMonster, Mathf.Abs(value));
				
				// A positive overkill result fires OnMonsterOverKill with the target's opponent
				// player.
				if (m_target.ApplyOverkill() > 0)
				{
					SceneSingleton<Battle>.Instance.OnMonsterOverKill.Invoke(m_target.OpponentPlayer);
				}
				
				if (!m_behaviour.IgnorePassiveSkillTriggers)
				{
					SceneSingleton<SkillBehaviourNotifier>.Instance.InvokeCastingDamage(Behaviour.CastingMonster, m_target);
				}
			}
		}
		
		protected override void Remove()
		{
		}
	}
}
