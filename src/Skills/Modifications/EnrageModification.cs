/*
 * Marks a monster as enraged until the battle next activates that same monster. At that point the
 * modification asks the monster's skills to remove it, which clears the flag and the subscription.
 */
using UnityEngine;

namespace Skills.Modifications
{
    public class EnrageModification : SkillModification
    {
        protected override void Apply()
        {
            Battle.Instance.MonsterActivated += OnMonsterActivated;
            m_target.CombatBehaviours.Enraged = true;
            MM.Log.DebugGreen("Skill: Enrage: {0}", m_target.Definition.LocalizedName);
            SkillBehaviourNotifier.Instance.InvokeCastingEnrage(Behaviour.CastingMonster, m_target);
        }

        protected override void Remove()
        {
            m_target.CombatBehaviours.Enraged = false;
            Battle.Instance.MonsterActivated -= OnMonsterActivated;
        }

        void OnMonsterActivated(Player.Type player, Monster previous, Monster target)
        {
            // Activations of other monsters are ignored, so the rage lasts until the target itself
            // is activated.
            if (target == m_target)
            {
                m_target.Skills.RemoveModification(this);
            }  
        }
    }
}
