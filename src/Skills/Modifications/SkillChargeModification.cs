/*
 * Adds skill charge to a monster's activated skills, computed from a stat of the target or the
 * caster times a multiplier.
 */
using Definitions;
using UnityEngine;

namespace Skills.Modifications
{
    public class SkillChargeModification : SkillModification
    {
        float m_modification = 0;

        protected override void Apply()
        {
            var multiplier = Behaviour.Definition.SkillChargeAffector.Multiplier;
            var modifier = 0f;
            if (Behaviour.Definition.SkillChargeAffector.UseTargetsStat)
            {
                modifier = Behaviour.Definition.SkillChargeAffector.Resolver.GetValue(m_target) * multiplier;
            }
            else
            {
                modifier = Behaviour.Definition.SkillChargeAffector.Resolver.GetValue(Behaviour.CastingMonster) * multiplier;
            }
            m_modification += modifier;
            // The amount is truncated to int before charging, so 2.7 charges 2. Remove is empty,
            // so charge already granted stays after removal.
            m_target.ActivatedSkills.Charge((int)modifier);
            MM.Log.DebugGreen("Skill: Skill Charge Buff: {0} + {1}", m_target.Definition.LocalizedName, modifier);
        }

        protected override void Remove() { }
    }
}
