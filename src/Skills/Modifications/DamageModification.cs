/*
 * Raises a monster's damage buff by a stat value times a multiplier, reading the stat from the
 * target or the caster as the definition selects. Removal subtracts the whole accumulated amount.
 */
using Definitions;
using UnityEngine;

namespace Skills.Modifications
{
    public class DamageModification : SkillModification
    {
        float m_modification;

        protected override void Apply()
        { 
            var multiplier = Behaviour.Definition.DamageAffector.Multiplier;
            var modifier = 0f;
            if (Behaviour.Definition.DamageAffector.UseTargetsStat)
            {
                modifier = Behaviour.Definition.DamageAffector.Resolver.GetValue(m_target) * multiplier;
            }
            else
            {
                modifier = Behaviour.Definition.DamageAffector.Resolver.GetValue(Behaviour.CastingMonster) * multiplier;
            }
            // Accumulates over repeated applications. With a resolver value of 10 and a multiplier
            // of 0.5, each Apply adds 5, so two applications leave 10 and Remove subtracts 10.
            m_modification += modifier;
            m_target.Stats.DamageBuff += modifier;
            MM.Log.DebugGreen("Skill: Buff Damage: {0} + {1}", m_target.Definition.LocalizedName, m_modification);
        }

        protected override void Remove()
        {
            m_target.Stats.DamageBuff -= m_modification;
            m_modification = 0;
        }
    }
}
