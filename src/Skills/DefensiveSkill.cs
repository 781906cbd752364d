/*
 * Monster defensive skill that turns random standard gems into defensive blocks, one after
 * another. Cast picks the gems, then CastDefense recursively spawns a DefensiveBehaviour on each
 * gem. When the definition has no turn warnings, the effect is applied at once. After the last
 * gem, OnDefensiveSkillTriggered fires. Construct must run first; a turn delay counts down through
 * TurnEnded, and Ready reports when it reaches zero.
 */
using Blocks;
using Definitions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Skills
{
    public class DefensiveSkill : ScriptableObject
    {
        public float SpawnWaitTime = 0.3f;
        public float ActivateWaitTime = 0.3f;

        public event System.Action<DefensiveSkill> OnDefensiveSkillTriggered = (DefensiveSkill a) => { };
        public event System.Action<DefensiveSkill, int> OnDefensiveSkillDelayChanged = (DefensiveSkill a, int b) => { };

        /// <summary>
        /// Shared across the recursive CastDefense calls: m_affectedGems holds the gems not yet
        /// processed, and m_state holds the one in progress.
        /// </summary>
        private DefensiveSkillState m_state;
        private List<Gem> m_affectedGems;

        private int m_delay;

        public int TurnDelay
        {
            get { return m_delay; }
        }

        public bool Ready
        {
            get { return m_delay == 0; }
        }

        public Monster CastingMonster { get; private set; }

        public DefensiveSkillDefinition Definition { get; private set; }

        public DefensiveSkill Construct(Monster monster, DefensiveSkillDefinition definition)
        {
            CastingMonster = monster;
            Definition = definition;
            m_delay = definition.TurnDelay;

            return this;
        }

        void OnDestroy()
        {
            CastingMonster = null;
            Definition = null;
        }


        public IEnumerator Cast()
        {
            // Element.Type.Count serves as the no-element value, so gems of any element are
            // picked.
            if (Definition.TargetElement != Element.Type.Count)
            {
                m_affectedGems = Board.Instance.GetRandomStandardGems(Definition.NumberOfTilesAffected, Definition.TargetElement);
            }
            else
            {
                m_affectedGems = Board.Instance.GetRandomStandardGems(Definition.NumberOfTilesAffected);
            }

            m_state = new DefensiveSkillState();
            m_state.Gem = m_affectedGems[0];
            m_affectedGems.Remove(m_state.Gem);

            yield return CastingMonster.StartCoroutine(CastDefense(m_state));
        }

        IEnumerator CastDefense(DefensiveSkillState state)
        {
            yield return SpawnDefensiveBehaviour(state);

            if (Definition.TurnWarnings == 0)
            {
                yield return ActivateDefensiveBehaviour(state);
            }

            // Each level removes one gem, so the recursion depth equals the gem count; for
            // example, 3 gems give three nested CastDefense calls before CastFinished.
            if (m_affectedGems.Count > 0)
            {
                m_state = new DefensiveSkillState();
                m_state.Gem = m_affectedGems[0];
                m_affectedGems.Remove(m_state.Gem);
                yield return CastDefense(m_state);
            }
            else
            {
                yield return CastFinished();
            }
        }

        IEnumerator SpawnDefensiveBehaviour(DefensiveSkillState state)
        {
            Gem defensiveGem = state.Gem;

            // A shaped definition puts a power gem of the caster's element into the same cell and
            // pops the old block. The new gem is stored in the state so the activation step finds
            // its behaviour.
            if (Definition.IsShaped)
            {
                GameObject powerGem = GemFactory.Instance.CreatePowerGem(Definition.StandardGemTypeShape, CastingMonster.Element.Identifier, state.Gem.Column, state.Gem.Row);
                defensiveGem = powerGem.GetComponent<Gem>();
                Board.Instance.SetGemAtIndex(defensiveGem, state.Gem.Column, state.Gem.Row);

                state.Gem.Block.Pop(false);
                state.Gem = defensiveGem;
            }

            DefensiveBehaviour behaviour = GemFactory.Instance.InstantiateBehaviour<DefensiveBehaviour>() as DefensiveBehaviour;
            defensiveGem.Block.Behaviour = behaviour.Construct(defensiveGem.Block, Definition);

            yield return new WaitForSeconds(SpawnWaitTime);
        }

        IEnumerator ActivateDefensiveBehaviour(DefensiveSkillState state)
        {
            Gem defensiveGem = state.Gem;
            DefensiveBehaviour behaviour = defensiveGem.Block.Behaviour as DefensiveBehaviour;
            yield return behaviour.ApplyDefensiveEffect();

            yield return new WaitForSeconds(ActivateWaitTime);
        }

        IEnumerator CastFinished()
        {
            m_affectedGems.Clear();
            m_affectedGems = null;

            OnDefensiveSkillTriggered(this);

            yield break;
        }

        /// <summary>
        /// At zero the delay restarts from the definition; otherwise it drops by one and never goes
        /// below zero. For example, a TurnDelay of 2 runs 2, 1, 0, 2. Listeners get the new value
        /// every turn.
        /// </summary>
        public void TurnEnded()
        {
            if (m_delay == 0)
            {
                m_delay = Definition.TurnDelay;
            }
            else
            {
                m_delay = Mathf.Max(0, m_delay -= 1);
            }

            OnDefensiveSkillDelayChanged(this, m_delay);
        }

        private class DefensiveSkillState
        {
            public Gem Gem;
        }
    }
}
