/*
 * Adds evasion to a monster, scaled by the caster's critical chance and capped for each
 * application. Removal undoes the accumulated total and turns the evade visual off.
 */
using UnityEngine;

namespace Skills.Modifications
{
    public class EvadeModification : SkillModification
    {
        float m_value = 0;

        protected override void Apply()
        {
            var probability = m_behaviour.Definition.Evade;
            var critical = m_behaviour.CastingMonster.Stats.CalculatedCriticalChance;
            // Example: Evade 0.8 and critical chance 0.75 give 0.6, which is capped to 0.5. Evade
            // 0.4 with 0.5 gives 0.2, unchanged.
            var result = probability * critical;
            if (result > .5f)
            {
                result = .5f;
            }
            // m_value accumulates each cast's share, so Remove subtracts the whole total once.
            m_value += result;
            m_target.CombatBehaviours.Evading += result;
            MM.Log.DebugGreen("Skill: Evade: {0} = {1}", m_target.Definition.LocalizedName, m_target.CombatBehaviours.Evading);
            m_target.Evade(true);
            SkillBehaviourNotifier.Instance.InvokeCastingEvade(m_behaviour.CastingMonster, m_target);
        }

        protected override void Remove()
        {
            m_target.Evade(false);
            m_target.CombatBehaviours.Evading -= m_value;
            m_value = 0;
        }
    }
}
