/*
 * One effect of a skill. Construct pulls AI lookup data for its skill type and difficulty and
 * builds the modifications and targets. Activate creates the modifications on each valid target,
 * Cast applies them, and Deactivate removes reversible ones and raises Deactivated. Behaviours
 * with LastsForNumberOfTurns above zero hook BattleFlow turn callbacks and end once every
 * modification reports its turns done. Zero-turn behaviours end right after a full Cast. The
 * caster's death also deactivates an active behaviour.
 */
using System;
using Skills;
using UnityEngine;
using System.Linq;
using MelriLor.Core;
using System.Collections.Generic;
using Definitions;
using Skills.Modifications;
using AI;

namespace Skills
{
    public class SkillBehaviour : Skills.Skill
    {
        public Action<SkillBehaviour> Deactivated = delegate {};

        public GameObject                           SkillEffectPrefab;
        public global::Definitions.SkillBehaviourDefinition Definition;

        public DefinitionSkill DefinitionBestSkillSelfTeam;
        public DefinitionSkill DefinitionBestSkillEnemyTeam;
        public SkillOrderDefinition SkillOrderDefinition;

        public int CastsCount;

        private List<Skills.Modifications.ISkillModifications> m_modifications = new List<Skills.Modifications.ISkillModifications>();

        /// <summary>
        /// Counts Activate calls not yet matched by Deactivate; turn and death hooks are attached
        /// only while it is zero.
        /// </summary>
        private int m_activatedCount;

        private Sprite    m_skillIcon;

        public bool m_active;

        public bool IgnorePassiveSkillTriggers;

        SkillBehaviourTargets m_targetting;

        BattleFlow m_battleFlow;

        
        public int ActivatedCount
        {
            get { return m_activatedCount; }
        }

    	public bool SelectableTarget
    	{
            get
            {
                string target = Definition.TargetMonster;
                // Any TargetMonster text containing selectable counts, whatever else it holds.
                return target.Contains("selectable");
            }
    	}

        public bool Active { get { return m_active; } }

        public List<Monster> Targets{get { return m_targetting.Targets; }}

        public SkillBehaviourTargets Targetting { get { return m_targetting; } }

        public virtual SkillBehaviour Construct(Monster monster, global::Definitions.SkillBehaviourDefinition definition)
        {
            CastingMonster = monster;
            Definition     = definition;

            Difficulty difficulty = BattleContext.Instance.Difficulty;
            this.DefinitionBestSkillSelfTeam  = AIDatabase.Instance.GetDefinitionBestSkillSelfTeam( definition.SkillType, difficulty );
            this.DefinitionBestSkillEnemyTeam = AIDatabase.Instance.GetDefinitionBestSkillEnemyTeam( definition.SkillType, difficulty );
            this.SkillOrderDefinition = AIDatabase.Instance.GetDefinitionSkillOrder( definition.SkillType, difficulty );

            // Modifications and targeting are built from this behaviour, so CastingMonster and
            // Definition must be set first.
            m_modifications   = ModificationsFactory.CreateModifications(this);
            m_targetting = new SkillBehaviourTargets(this);

            return this;
        }

        void OnDestroy()
        {
            if (Active)
            {
                Deactivate();
            }

            // Forced removal runs even for non-reversible behaviours, before targets and
            // modifications are cleared.
            RemoveModifications(true);

            Targets.Clear();

            CastingMonster = null;
            Definition     = null;
            m_modifications.Clear();
            
    		m_targetting.Dispose();
    		m_targetting = null;
        }

        public bool Activate()
        {
            // Turn hooks attach only on the first activation of a lasting behaviour. A
            // TurnOverride other than None ties the callback to that BattleFlow phase instead of
            // the current player's turn.
            if (m_activatedCount == 0 && Definition.LastsForNumberOfTurns > 0)
            {
                m_battleFlow = SceneSingleton<Battle>.Instance.GetComponent<BattleFlow>();
                if (Definition.TurnOverride != BattleFlow.State.None)
                {
                    m_battleFlow.AttachPhase(OnTurnCompleted, Definition.TurnOverride);
                }
                else
                {
                    m_battleFlow.AttachCurrentPlayerTurn(OnTurnCompleted);
                }
            }

            if (m_activatedCount == 0)
            {
                CastingMonster.Health.Died += OnMonsterDied;
            }

            for (int i = 0; i < Targets.Count; ++i)
            {
                Monster target = Targets[i];

                // Spell-immune and dead targets get no modifications.
                if (target.CombatBehaviours.SpellImmune || target.Health.Dead)
                {
                    continue;
                }

                for (int ii = 0; ii < m_modifications.Count; ++ii)
                {
                    ISkillModifications modification = m_modifications[ii];

                    // A life-linked target is replaced by both monsters of its link, so each
                    // modification is created on the two linked monsters instead of the target
                    // itself.
                    if (target.CombatBehaviours.LifeLink != null)
                    {
                        var linkedMonster1 = target.CombatBehaviours.LifeLink.LinkedMonster1;
                        var linkedMonster2 = target.CombatBehaviours.LifeLink.LinkedMonster2;

                        Log.Debug(string.Format("LifeLink 1: {0}", linkedMonster1.Definition.LocalizedName));
                        Log.Debug(string.Format("LifeLink 2: {0}", linkedMonster2.Definition.LocalizedName));

                        modification.Create(linkedMonster1);
                        modification.Create(linkedMonster2);
                    }
                    else
                    {
                        modification.Create(target);
                    }
                }
            }

            ++m_activatedCount;
            // Resetting CastsCount lets a non-per-turn behaviour be cast once more after each
            // activation.
            CastsCount = 0;
            m_active   = true;
            return true;
        }

        public void Deactivate()
        {
            --m_activatedCount;

            // m_battleFlow is set only by a lasting activation, so a behaviour never attached
            // skips the detach.
            if (Definition.LastsForNumberOfTurns > 0 && m_battleFlow)
            {
                if (Definition.TurnOverride != BattleFlow.State.None)
                {
                    m_battleFlow.DetachFromPhase(OnTurnCompleted);
                }
                else
                {
                    m_battleFlow.DetachFromPlayerTurn(OnTurnCompleted);
                }
            }
            
            // Non-reversible behaviours keep their modifications after deactivating.
            if (Definition.Reversible)
            {
                RemoveModifications();
            }

            if (m_activatedCount == 0)
            {
                CastingMonster.Health.Died -= OnMonsterDied;
            }

            m_active   = false;
            CastsCount = 0;

            Deactivated(this);
        }

        private void OnTurnCompleted()
        {
            if (!m_active)
            {
                return;
            }

            // Every modification's TurnCompleted is called, with no early stop, and the behaviour
            // deactivates only when all of them return true.
            bool toRemove = true;
            for (int i = 0; i < m_modifications.Count; ++i)
            {
                ISkillModifications modification = m_modifications[i];
                if (modification.TurnCompleted() == false)
                {
                    toRemove = false;
                }
            }

            if (toRemove)
            {
                Deactivate();
            }
        }

        void OnMonsterDied(Health health)
        {
            if (m_active)
            {
                Deactivate();
            }
        }

        public bool TurnCast()
        {
            return Cast(true);
        }

        public bool Cast(bool turnCast = false)
        {
            Log.Debug("Cast...");

            if (CanCast(turnCast))
            {
                for (int i = 0; i < m_modifications.Count; ++i)
                {
                    m_modifications[i].Apply();
                }

                // CastEnded runs only for this overload. The targeted Cast below applies
                // modifications without counting the cast or deactivating.
                CastEnded();
                return true;
            }

            return false;
        }

        public bool Cast(Monster target, bool turnCast = false)
        {
            if (CanCast(turnCast))
            {
                for (int i = 0; i < m_modifications.Count; ++i)
                {
                    m_modifications[i].Apply(target);
                }
                return true;
            }

            return false;
        }

        private bool CanCast(bool turnCast)
        {
            // The cast kind must match the definition: per-turn behaviours accept only TurnCast,
            // others only Cast. A non-per-turn behaviour is refused once CastsCount is above zero,
            // so a first Cast() succeeds and a second returns false until Activate resets the
            // count.
            if ((turnCast && !Definition.CastsPerTurn) || (!turnCast && Definition.CastsPerTurn))
            {
                return false;
            }
            
            if (!Definition.CastsPerTurn && CastsCount > 0)
            {
                return false;
            }

            return true;
        }

        public void CastEnded()
        {
            ++CastsCount;
            
            // A behaviour lasting zero turns ends right after its cast.
            if (Definition.LastsForNumberOfTurns == 0)
            {
                Deactivate();
            }
        }

        public void RemoveModifications(bool force = false)
        {
            foreach (ISkillModifications modification in m_modifications)
            {
                modification.Remove(force);
            }
        }

        public void ModificationRemoved(SkillModification modification)
        {
            bool removeSkillBehaviour = true;

            // RemoveModification is called on every modification; the behaviour deactivates only
            // if none of them has modifications left.
            for (int i = 0; i < m_modifications.Count; ++i)
            {
                m_modifications[i].RemoveModification(modification);

                if (removeSkillBehaviour == true)
                {
                    removeSkillBehaviour = !m_modifications[i].HasModifications;
                }
            }

            if (removeSkillBehaviour == true)
            {
                Deactivate();
            }
        }
    }
}
