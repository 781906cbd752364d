/*
 * Base for every effect a skill places on a monster. It stores the skill behaviour, the target and
 * a turn counter, and wraps the subclasses' Apply and Remove. Apply runs on the first application,
 * and again on later ones only for CastsPerTurn skills. Remove runs only after something was
 * applied; it then resets the count and notifies the behaviour. TurnCompleted counts down and
 * reports expiry.
 */
using Definitions;
using System;
using UnityEngine;

namespace Skills.Modifications
{
    [Serializable]
    public abstract class SkillModification
    {
        /// <summary>
        /// Number of times Apply has run since the last removal; zero means not applied.
        /// </summary>
        [SerializeField]
        protected int m_applied;
        [SerializeField]
        protected SkillBehaviour m_behaviour;
        [SerializeField]
        protected Monster m_target;
        [SerializeField]
        protected int m_remainingNumberTurns;

        protected SkillModification() { }

        protected abstract void Apply();
        protected abstract void Remove();

        public bool Applied
        {
            get { return m_applied > 0; }
        }
        public SkillBehaviour Behaviour
        {
            get { return m_behaviour; }
        }
        public Monster Target
        {
            get { return m_target; }
        }

        /// <summary>
        /// Returns this, so a freshly created subclass can be constructed and configured in one
        /// expression.
        /// </summary>
        public SkillModification Construct(SkillBehaviour behaviour, Monster target)
        {
            m_behaviour = behaviour;
            m_target = target;

            m_remainingNumberTurns = m_behaviour.Definition.LastsForNumberOfTurns;

            return this;
        }

        public bool ApplyModification()
        {
            if (m_applied == 0 || m_behaviour.Definition.CastsPerTurn)
            {
                MM.Log.DebugBlue("apply to: {0} > {1}", m_target.Definition.MonsterIdentifier, Behaviour.Definition.Identifier);
                Apply();
                m_applied++;
                return true;
            }

            return false;
        }

        public void RemoveModification()
        {
            if (m_applied > 0)
            {
                MM.Log.DebugGreen("Removing mod [{0}] from [{1}]", Behaviour.Definition.Identifier, Target.Definition.LocalizedName);
                Remove();
                m_applied = 0;
                m_behaviour.ModificationRemoved(this);
            }
        }

        public virtual void ReapplyModification()
        {
            MM.Log.DebugRed("reapply to: {0} > {1}", m_target.Definition.MonsterIdentifier, Behaviour.Definition.Identifier);
            m_remainingNumberTurns = m_behaviour.Definition.LastsForNumberOfTurns;
        }

        public bool TurnCompleted()
        {
            // The counter floors at -1. Example: with LastsForNumberOfTurns 2 it counts 1 then 0,
            // expiring after the second turn, or after the third for CastsPerTurn when it reaches
            // -1. A definition value of -1 never expires.
            m_remainingNumberTurns = Mathf.Max(m_remainingNumberTurns -= 1, -1);
            if (m_behaviour.Definition.LastsForNumberOfTurns == -1)
            {
                return false;
            }
            if (m_behaviour.Definition.CastsPerTurn)
            {
                return m_remainingNumberTurns == -1;
            }
            return m_remainingNumberTurns < 1;
        }
    }
}
