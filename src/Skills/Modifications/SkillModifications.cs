/*
 * Holds the modifications one skill has created, one per target unless the skill stacks with
 * itself, and passes apply, remove and turn-end calls on to them. Applying and removing go through
 * each target's MonsterSkills, so that component's category slots and lists stay in step with each
 * modification's state.
 */
using Definitions;
using System.Collections.Generic;
using UnityEngine;

namespace Skills.Modifications
{
    public class SkillModifications<T> : ISkillModifications
        where T : SkillModification, new()
    {
        SkillBehaviour m_skill;
        List<SkillModification> m_modifications = new List<SkillModification>();

        public SkillModifications(SkillBehaviour skill)
        {
            m_skill = skill;
        }

        public bool HasModifications
        {
            get { return m_modifications.Count > 0; }
        }

        SkillModification GetModification(Monster target)
        {
            for (int i = 0; i < m_modifications.Count; ++i)
            {
                var modification = m_modifications[i];
                if (m_modifications[i].Target == target)
                {
                    return modification;
                }
            }

            return null;
        }

        /// <summary>
        /// Example: without StacksWithSelf, casting twice on the same monster returns the first
        /// object, with its turns reset by ReapplyModification. With StacksWithSelf, each cast adds
        /// a new object. New objects are only created and stored here, not applied.
        /// </summary>
        public SkillModification Create(Monster target)
        {
            var stacks = m_skill.Definition.StacksWithSelf;
            var modification = GetModification(target);
            if (stacks || modification == null)
            {
                var newModification = new T().Construct(m_skill, target) as T;
                m_modifications.Add(newModification);
                return newModification;
            }
            else
            {
                modification.ReapplyModification();
            }

            return modification;
        }

        public void Apply()
        {
            for (int i = 0; i < m_modifications.Count; ++i)
            {
                var modification = m_modifications[i];
                modification.Target.Skills.ApplyModification(modification);
            }
        }

        public void Apply(Monster target)
        {
            for (int i = 0; i < m_modifications.Count; ++i)
            {
                var modification = m_modifications[i];
                if (modification.Target == target)
                {
                    modification.Target.Skills.ApplyModification(modification);
                }
            }
        }

        /// <summary>
        /// Iterates over a copy so the loop is unaffected if the removals change m_modifications.
        /// Force lets non-reversible modifications be removed.
        /// </summary>
        public void Remove(bool force)
        {
            var modifications = new List<SkillModification>(m_modifications);
            for (int i = 0; i < modifications.Count; ++i)
            {
                var modification = modifications[i];
                modifications[i].Target.Skills.RemoveModification(modification, force);
            }
        }

        public bool RemoveModification(SkillModification modification)
        {
            return m_modifications.Remove(modification);
        }

        /// <summary>
        /// Returns true only when every modification reports expiry, and also when the list is
        /// empty.
        /// </summary>
        public bool TurnCompleted()
        {
            bool anyValid = true;
            for (int i = 0; i < m_modifications.Count; ++i)
            {
                if (!m_modifications[i].TurnCompleted())
                {
                    anyValid = false;
                }
            }

            return anyValid;
        }
    }
}
