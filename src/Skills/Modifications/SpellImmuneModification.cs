/*
 * Makes the target immune to spells while applied. Removal clears the flag only if the target
 * still exists.
 */
using UnityEngine;

namespace Skills.Modifications
{
    public class SpellImmuneModification : SkillModification
    {
        protected override void Apply()
        {
            m_target.CombatBehaviours.SpellImmune = true;
            MM.Log.DebugGreen("Skill: Spell Immune: {0}", m_target.Definition.LocalizedName);
        }

        protected override void Remove()
        {
            if (m_target)
            {
                m_target.CombatBehaviours.SpellImmune = false;
            }
        }
    }
}
