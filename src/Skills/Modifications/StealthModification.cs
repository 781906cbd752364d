/*
 * Marks the target stealthed while applied and announces the cast through the skill notifier.
 * Removal clears the flag.
 */
using UnityEngine;

namespace Skills.Modifications
{
    public class StealthModification : SkillModification
    {
        protected override void Apply()
        {
            m_target.CombatBehaviours.Stealthed = true;
            MM.Log.DebugGreen("Skill: Stealth: {0}", m_target.Definition.LocalizedName);
            SkillBehaviourNotifier.Instance.InvokeCastingStealth(Behaviour.CastingMonster, m_target);
        }

        protected override void Remove()
        {
            m_target.CombatBehaviours.Stealthed = false;
        }
    }
}
