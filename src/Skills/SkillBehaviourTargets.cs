/*
 * Resolves the monsters one skill behaviour acts on from its definition's TargetMonster text,
 * reading each side from the scene's Battle. Find rebuilds the automatic list for a caster, while
 * AvailableSelectableTargets fills a caller's list with the candidates a player may pick and
 * AddSelectable records each pick once. Targets exposes the live list itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Skills
{
    /// <summary>
    /// The monsters a skill behaviour acts on. Definition.TargetMonster names them: "self", or a side
    /// ("enemy", otherwise the caster's team) narrowed to its "active" monster, one "random" monster,
    /// or every living one; "selectable" targets are picked by a player from the side's targetable
    /// monsters (taunt and stealth applied).
    /// </summary>
    public class SkillBehaviourTargets
    {
        SkillBehaviour m_behaviour;
        List<Monster> m_targets = new List<Monster>();

        public SkillBehaviourTargets(SkillBehaviour behaviour)
        {
            m_behaviour = behaviour;
        }

        public List<Monster> Targets { get { return m_targets; } }

        /// <summary>
        /// A substring test, so any name containing "enemy" targets the adversaries and every other
        /// name the caster's own team.
        /// </summary>
        bool TargetsEnemy { get { return m_behaviour.Definition.TargetMonster.Contains("enemy"); } }

        public void AddSelectable(Monster target)
        {
            if (!m_targets.Contains(target))
            {
                m_targets.Add(target);
            }
        }

        public void AvailableSelectableTargets(List<Monster> targets)
        {
            Monster caster = m_behaviour.CastingMonster;
            Battle battle = SceneSingleton<Battle>.Instance;

            if (TargetsEnemy)
            {
                // The list passed in is appended to, not cleared; enemy candidates come from
                // Battle's defending list, while the team branch offers every living teammate.
                battle.GetDefendingMonsters(caster.PlayerType, targets);
            }
            else
            {
                targets.AddRange(battle.GetTeamMonsters(caster.PlayerType).FindAll(m => m.Health.Alive));
            }
        }

        public void Find(Monster caster)
        {
            m_targets.Clear();

            string target = m_behaviour.Definition.TargetMonster;
            Battle battle = SceneSingleton<Battle>.Instance;

            if (target == "self")
            {
                m_targets.Add(caster);
                return;
            }

            List<Monster> side = TargetsEnemy ? battle.GetAdversaryMonsters(caster.PlayerType) : battle.GetTeamMonsters(caster.PlayerType);
            List<Monster> alive = side.FindAll(m => m.Health.Alive);

            // "active" is checked before "random", so a name holding both picks the side's active
            // monster; a dead or missing active monster leaves the list empty.
            if (target.Contains("active"))
            {
                Monster active = TargetsEnemy ? battle.GetAdversaryMonster(caster.PlayerType) : battle.GetAttackingMonster(caster.PlayerType);
                if (active != null && active.Health.Alive)
                {
                    m_targets.Add(active);
                }
            }
            else if (target.Contains("random"))
            {
                if (alive.Count > 0)
                {
                    // Random.Range with integer bounds excludes the maximum, so with three living
                    // monsters the index is 0, 1 or 2.
                    m_targets.Add(alive[Random.Range(0, alive.Count)]);
                }
            }
            else
            {
                m_targets.AddRange(alive);
            }
        }

        public void Clear()
        {
            m_targets.Clear();
        }

        public void Dispose()
        {
            m_targets.Clear();
            // Find and AvailableSelectableTargets need the behaviour, so they must not be called
            // after Dispose.
            m_behaviour = null;
        }
    }
}
