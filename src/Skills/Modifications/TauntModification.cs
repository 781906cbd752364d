/*
 * Marks the target taunted until an attack on it finishes. Then it asks the target's skills to
 * remove the modification, which clears the flag and drops the battle subscription.
 */
using UnityEngine;

namespace Skills.Modifications
{
    public class TauntModification : SkillModification
    {
        protected override void Apply()
        {
            Battle.Instance.MonsterAttackFinished += OnMonsterAttacked;
            m_target.CombatBehaviours.Taunted = true;
            MM.Log.DebugGreen("Skill: Taunt: {0}", m_target.Definition.LocalizedName);
            SkillBehaviourNotifier.Instance.InvokeCastingTaunt(Behaviour.CastingMonster, m_target);
        }

        protected override void Remove()
        {
            m_target.CombatBehaviours.Taunted = false;
            Battle.Instance.MonsterAttackFinished -= OnMonsterAttacked;
        }

        void OnMonsterAttacked(Monster source, Monster target, bool critical)
        {
            // Only attacks whose target is this monster end the taunt; the attacker and the
            // critical flag do not matter.
            if (target == m_target)
            {
                m_target.Skills.RemoveModification(this);
            }
        }
    }
}
