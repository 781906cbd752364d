/*
 * Grants double strike to a monster for one attack. It sets the target's DoubleStrike value and
 * watches the battle's player combat phases. It removes itself when a combat phase ends in which
 * the target was the acting player's monster.
 */
using UnityEngine;

namespace Skills.Modifications
{
    public class DoubleStrikeModification : SkillModification
    {
        bool m_attackHasStarted;
        /// <summary>
        /// Looked up when the object is constructed, so a Battle with a BattleFlow must exist
        /// whenever this modification is created.
        /// </summary>
        BattleFlow m_flow = SceneSingleton<Battle>.Instance.GetComponent<BattleFlow>();

        protected override void Apply()
        {
            m_flow.PlayerCombatPhase += OnPlayerCombatPhaseStarted;
            m_flow.PlayerCombatPhaseEnded += OnPlayerCombatPhaseEnded;
            m_attackHasStarted = false;
            
            m_target.CombatBehaviours.DoubleStrike = m_behaviour.Definition.DoubleStrike;
            MM.Log.DebugGreen("Skill: Double Strike: {0} = {1}", m_target.Definition.LocalizedName, m_target.CombatBehaviours.DoubleStrike);
        }

        /// <summary>
        /// A reapplied modification waits for a fresh attack instead of expiring when the current
        /// phase ends.
        /// </summary>
        public override void ReapplyModification()
        {
            base.ReapplyModification();
            m_attackHasStarted = false;
        }

        protected override void Remove()
        {
            if (m_target)
            {
                m_target.CombatBehaviours.DoubleStrike = 0;
                m_flow.PlayerCombatPhase -= OnPlayerCombatPhaseStarted;
                m_flow.PlayerCombatPhaseEnded -= OnPlayerCombatPhaseEnded;
            }
        }

        void OnPlayerCombatPhaseStarted(Player player)
        {
            var target = player.PlayerType == Player.Type.Human ? Battle.Instance.PlayerMonster : Battle.Instance.OpponentMonster;
            // Recomputed at every phase start, so a phase in which the other side's monster
            // attacks clears a flag left from earlier.
            m_attackHasStarted = m_target == target;
        }

        void OnPlayerCombatPhaseEnded(Player player)
        {
            if (m_attackHasStarted)
            {
                m_target.Skills.RemoveModification(this);
            }
        }
    }
}
