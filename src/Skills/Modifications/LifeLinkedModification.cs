/*
 * Links the health of the casting monster and the target through a MonstersLifeLink while applied,
 * and detaches the link on removal. Casting on itself creates no link.
 */
using UnityEngine;

namespace Skills.Modifications
{
    public class LifeLinkedModification : SkillModification
    {
        Monster m_caster;
        MonstersLifeLink m_link;

        protected override void Apply()
        {
            if (m_target != Behaviour.CastingMonster)
            {
                m_caster = Behaviour.CastingMonster;

                if (m_target != m_caster)
                {
                    m_link = new MonstersLifeLink(m_caster, m_target);
                    m_link.Attach();
                    MM.Log.DebugGreen("Skill: Life Linked: {0} <-> {1}", Behaviour.CastingMonster.Definition.LocalizedName, m_target.Definition.LocalizedName);
                }
            }
        }

        protected override void Remove()
        {
            MM.Log.DebugGreen("Removing life-link modification");
            // No link exists when the caster targeted itself, and a destroyed target is skipped,
            // so Detach runs only for a live target with an attached link.
            if (m_target && m_link != null)
            {
                m_link.Detach();
                m_link = null;
            }
        }
    }
}
