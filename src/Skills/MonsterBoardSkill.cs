/*
 * Pairs a power-gem cost with a BoardGem in the monster's element. The gem is built either from a
 * skill definition, taking its behaviour from GemFactory, or from a bare gem id with no behaviour.
 */
using Skills;
using System;
using UnityEngine;

namespace Skills
{
    public class MonsterBoardSkill : IComparable<MonsterBoardSkill>
    {
        public int Cost { get; private set; }

        private BoardGem m_gem;
        public BoardGem Gem { get { return m_gem; } }

        public MonsterBoardSkill Construct(Monster monster, Definitions.MonsterSkillDefinition definition, int cost)
        {
            Cost = cost;

            m_gem = new BoardGem();
            m_gem.ElementType = monster.Element.Identifier;
            m_gem.Identifier = definition.GemType;
            m_gem.BlockBehaviour = GemFactory.Instance.GetBehaviour(definition.Skill);

            return this;
        }

        public MonsterBoardSkill Construct(Monster monster, string powerGemId, int cost)
        {
            Cost = cost;

            m_gem = new BoardGem();
            m_gem.ElementType = monster.Element.Identifier;
            m_gem.Identifier = powerGemId;
            m_gem.BlockBehaviour = null;

            return this;
        }

        /// <summary>
        /// Orders by cost, then puts gems without a behaviour before those with one, since false
        /// sorts below true; MonsterBoardSkills.GetPowerGem scans from the end, so at equal cost it
        /// prefers the gem with a behaviour.
        /// </summary>
        public int CompareTo(MonsterBoardSkill other)
        {
            int valueCompare = Cost.CompareTo(other.Cost);

            if (valueCompare == 0)
            {
                bool thisBlock = (m_gem.BlockBehaviour != null);
                bool otherBlock = (other.Gem.BlockBehaviour != null);
                return thisBlock.CompareTo(otherBlock);
            }

            return valueCompare;
        }
    }
}
