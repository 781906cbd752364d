/*
 * Silences the target while applied and announces the cast through the skill notifier. Removal
 * clears the flag unless the target has been destroyed.
 */
using UnityEngine;

namespace Skills.Modifications
{ 
    public class SilenceModification : SkillModification
    {
        protected override void Apply()
        {
            m_target.CombatBehaviours.Silenced = true;
            MM.Log.DebugGreen("Skill: Silence: {0}", m_target.Definition.LocalizedName);
            SkillBehaviourNotifier.Instance.InvokeCastingSilence(Behaviour.CastingMonster, m_target);
        }

        protected override void Remove()
        {
            if (m_target)
            {
                m_target.CombatBehaviours.Silenced = false;
            }
        }
    }
}
