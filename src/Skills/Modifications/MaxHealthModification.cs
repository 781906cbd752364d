/*
 * Raises a monster's maximum health by a stat value times a multiplier. On removal it lowers the
 * maximum again and pulls current health down to fit.
 */
using Definitions;
using UnityEngine;

namespace Skills.Modifications
{
    public class MaxHealthModification : SkillModification
    {
        int m_modification = 0;

        protected override void Apply()
        {
            var multiplier = Behaviour.Definition.MaxHealthAffector.Multiplier;
            var modifierTarget = (int)Behaviour.Definition.MaxHealthAffector.Resolver.GetValue(m_target);
            var modifierCaster = (int)Behaviour.Definition.MaxHealthAffector.Resolver.GetValue(Behaviour.CastingMonster);
            int modifier;
            if (Behaviour.Definition.MaxHealthAffector.UseTargetsStat)
            {
                // The product is truncated to int: 33 times 0.5 gives 16.
                modifier = (int)(Behaviour.Definition.MaxHealthAffector.Resolver.GetValue(m_target) * multiplier);
            }
            else
            {
                modifier = (int)(Behaviour.Definition.MaxHealthAffector.Resolver.GetValue(Behaviour.CastingMonster) * multiplier);
            }
            m_modification += modifier;

            var health = m_target.Health;
            health.MaxHealth += modifier;
            m_target.Health.HealthChanged(0);
            MM.Log.DebugGreen("Skill: Buff Max Health: {0} + {1}", m_target.Definition.LocalizedName, m_modification);
        }

        protected override void Remove()
        {
            var health = m_target.Health;
            health.MaxHealth -= m_modification;
            // Example: a maximum of 100 buffed by 20 becomes 120 with current health at 115.
            // Removal sets the maximum back to 100 and current health to 100. Current health
            // already below the new maximum is kept.
            m_target.Health.CurrentHealth = Mathf.Min(m_target.Health.CurrentHealth, health.MaxHealth);
            m_target.Health.HealthChanged(0);

            m_modification = 0;
        }
    }
}
