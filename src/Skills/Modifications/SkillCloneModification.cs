/*
 * Lets the casting monster borrow the target's selected activated skill for one use. Apply builds
 * a new ActivatedSkill from the target's skill definition at the target's cost. It keeps the
 * caster's own skill as a backup, installs the clone and listens for its activation. The first
 * activation restores the backup and removes the modification; if the caster dies first, removal
 * restores it instead.
 */
using UnityEngine;

namespace Skills.Modifications
{
    public class SkillCloneModification : SkillModification
    {
        Monster m_caster;
        ActivatedSkill m_skillBackup;

        protected override void Apply()
        {
            if (m_target != Behaviour.CastingMonster)
            {
                m_caster = Behaviour.CastingMonster;

                if (m_target != m_caster)
                {
                    // get cost of the target's original skill
                    int cost = m_target.ActivatedSkills.SelectedSkill.ChargeAmount;
                    MM.Log.Info("cost of clone: {0}", cost);

                    var clonedSkill = ScriptableObject.CreateInstance(typeof(ActivatedSkill)) as ActivatedSkill;
                    // If Construct fails, the caster keeps its own skill and no backup is stored,
                    // though the modification still counts as applied.
                    if (clonedSkill.Construct(m_caster, m_target.ActivatedSkills.SelectedSkill.Definition, cost) != null)
                    {
                        m_skillBackup = m_caster.ActivatedSkills.SelectedSkill;
                        m_caster.ActivatedSkills.SelectedSkill = clonedSkill;
                        m_caster.ActivatedSkills.SkillCloneChanged(m_target);
                        m_caster.ActivatedSkills.SelectedSkill.SkillActivated += OnActivated;
                    }
                    else
                    {
                        MM.Log.DebugRed("Error cloning skill");
                    }

                    MM.Log.DebugGreen("Skill: Clone: {0} <-> {1}", Behaviour.CastingMonster.Definition.LocalizedName, m_target.Definition.LocalizedName);
                }
            }
        }

        void OnActivated(ActivatedSkill skill)
        {
            m_caster.ActivatedSkills.SelectedSkill.SkillActivated -= OnActivated;
            m_caster.Skills.RemoveModification(this);
            MM.Log.DebugGreen("Removing clone modification: Used up");
            m_caster.ActivatedSkills.SelectedSkill = m_skillBackup;
            m_caster.ActivatedSkills.SkillCloneChanged(null);
        }

        /// <summary>
        /// Does nothing while the caster is alive, because OnActivated restores the skill itself.
        /// When OnActivated triggers this removal, the caster is still alive, so the restore is not
        /// done twice. A null m_caster, as after a self-cast, also returns here.
        /// </summary>
        protected override void Remove() 
        {
            if (m_caster == null || m_caster.Health.Alive)
            {
                return;
            }

            MM.Log.DebugGreen("Removing clone modification: Dead");
            m_caster.ActivatedSkills.SelectedSkill.SkillActivated -= OnActivated;
            m_caster.ActivatedSkills.SelectedSkill = m_skillBackup;
            m_caster.ActivatedSkills.SkillCloneChanged(null);
        }
    }
}
