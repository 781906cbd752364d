/*
 * Sets the target's shrouded flag and visual while applied and announces the cast. Removal clears
 * both only if the target object still exists.
 */
using UnityEngine;

namespace Skills.Modifications
{
    public class ShroudedModification : SkillModification
    {
        protected override void Apply()
        {
            m_target.CombatBehaviours.Shrouded = true;
            m_target.Shroud(true);
            MM.Log.DebugGreen("Skill: Shroud: {0}", m_target.Definition.LocalizedName);
            SkillBehaviourNotifier.Instance.InvokeCastingShroud(Behaviour.CastingMonster, m_target);
        }

        protected override void Remove()
        {
            if (m_target)
            {
                m_target.Shroud(false);
                m_target.CombatBehaviours.Shrouded = false;
            }
        }
    }
}
