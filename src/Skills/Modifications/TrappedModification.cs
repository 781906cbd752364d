/*
 * Marks the target trapped while applied and announces the cast through the skill notifier.
 * Removal clears the flag.
 */
using UnityEngine;

namespace Skills.Modifications
{
    public class TrappedModification : SkillModification
    {
        protected override void Apply()
        {
            m_target.CombatBehaviours.Trapped = true;
            MM.Log.DebugGreen("Skill: Trapped: {0}", m_target.Definition.LocalizedName);
            SkillBehaviourNotifier.Instance.InvokeCastingTrap(Behaviour.CastingMonster, m_target);
        }

        protected override void Remove()
        {
            m_target.CombatBehaviours.Trapped = false;
        }
    }
}
