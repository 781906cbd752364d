/*
 * Drives the AI side of a battle. It registers the current wave's opponent monsters, and its
 * coroutines run as turn phases. BoardPhase deals random damage and charges skills, then casts
 * ready boss defensive skills and charged activated skills. PickPhase chooses an attacker and
 * TargetPhase a defender, and the base class's attack flow reads them back through
 * m_selectedMonster and SelectedTarget. When the last opponent monster is about to die, the death
 * hook locks the human player and the board and queues the wave-over sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Opponent : Player
{
    [SerializeField]
    private int m_minPopGemRange = 5;
    [SerializeField]
    private int m_maxPopGemRange = 15;

    [SerializeField]
    private int m_minDamageMultiplierRange = 1;
    [SerializeField]
    private int m_maxDamageMultiplierRange = 5;

    /// <summary>
    /// When skill charging is enabled, BoardPhase overwrites both charge range fields for each
    /// monster, so the inspector values only last until then.
    /// </summary>
    [SerializeField]
    private int m_minChargeRange = 1;
    [SerializeField]
    private int m_maxChargeRange = 10;

    [SerializeField]
    private int m_monsterCount = 3;

    [SerializeField]
    private float m_veryShortWaitTime = 0.025f;
    [SerializeField]
    private float m_shortWaitTime = 0.250f;
    [SerializeField]
    private float m_mediumWaitTime = 0.750f;
    [SerializeField]
    private float m_longWaitTime = 1.750f;

    /// <summary>
    /// Set by PickPhase and read by SelectBestTarget, so PickPhase must run before TargetPhase in a
    /// turn.
    /// </summary>
    private Monster m_selectedAttacker;

    public override Player.Type PlayerType { get { return Player.Type.Opponent; } }

    public override void SetupBattle(Battle battle, Combat combat)
    {
        base.SetupBattle(battle, combat);

        List<Monster> m = MelriLor.Core.Singleton<BattleContext>.Instance.CurrentWave.OpponentMonsters;
        battle.AddMonsters(Player.Type.Opponent, m);

        for (int i = 0; i < m.Count; i++)
        {
            // Each opponent monster's health routes its about-to-die check here, so the last
            // opponent's death can end the wave.
            m[i].Health.AboutToDie = OnMonsterAboutToDie;
        }
    }

    public override System.Collections.IEnumerator BoardPhase()
    {
        if (NUF.SkillChargeEnabled())
        {
            // Three attacks from the battle's current opponent monster on the player's monster,
            // each with its own damage roll.
            for(int count = 0; count < 3; count ++)
            {
                int minResult = SceneSingleton<Battle>.Instance.OpponentMonster.DamageValue.GetMin(m_battle.OpponentMonster.Difficulty);

                int maxResult = SceneSingleton<Battle>.Instance.OpponentMonster.DamageValue.GetMax(m_battle.OpponentMonster.Difficulty);

                // The int overload of Random.Range excludes the maximum, so a min of 4 and a max
                // of 9 yields 4 to 8, and equal bounds yield the min.
                int result = UnityEngine.Random.Range(minResult, maxResult);

                MM.Log.DebugYellow("Monster:[{0}] gems matched for min[{1}] to max[{2}] result[{3}]", SceneSingleton<Battle>.Instance.OpponentMonster.Definition.LocalizedName, minResult, maxResult, result);

                m_battle.Attack(m_battle.OpponentMonster, m_battle.PlayerMonster, result);
            }

            foreach (Monster monster in SceneSingleton<Battle>.Instance.OpponentMonsters)
            {
                // boss is true only for the battle's current OpponentMonster, independent of the
                // BossMonster flag that picks the designation below.
                bool boss = SceneSingleton<Battle>.Instance.OpponentMonster == monster;

                // A "MOB" type counts as Trash even when the monster is flagged as a boss;
                // otherwise BossMonster chooses Boss or Monster.
                if (monster.Definition.Type.Type == "MOB")
                {
                    m_minChargeRange = monster.ChargeValue.GetMin(monster.Difficulty, AI.ChargeValueDefinition.Designation.Trash, boss);
                    m_maxChargeRange = monster.ChargeValue.GetMax(monster.Difficulty, AI.ChargeValueDefinition.Designation.Trash, boss);
                }
                else if (monster.Definition.BossMonster)
                {               
                    m_minChargeRange = monster.ChargeValue.GetMin(monster.Difficulty, AI.ChargeValueDefinition.Designation.Boss, boss);
                    m_maxChargeRange = monster.ChargeValue.GetMax(monster.Difficulty, AI.ChargeValueDefinition.Designation.Boss, boss);
                }
                else if (!monster.Definition.BossMonster)
                {
                    m_minChargeRange = monster.ChargeValue.GetMin(monster.Difficulty, AI.ChargeValueDefinition.Designation.Monster, boss);
                    m_maxChargeRange = monster.ChargeValue.GetMax(monster.Difficulty, AI.ChargeValueDefinition.Designation.Monster, boss);
                }

                // Same exclusive upper bound: a charge range of 1 to 10 gives 1 to 9.
                int result = UnityEngine.Random.Range(m_minChargeRange, m_maxChargeRange);

                MM.Log.DebugYellow("Monster:[{0}] charged for min[{1}] to max[{2}] result[{3}]", monster.Definition.LocalizedName, m_minChargeRange, m_maxChargeRange, result);

                monster.ActivatedSkills.Charge(result);
            }
        }


        // Only boss monsters cast their defensive skill here, one at a time, each waited on before
        // the next; skills that are not ready or whose monster is silenced are skipped.
        for (int i = 0; i < SceneSingleton<Battle>.Instance.OpponentMonsters.Count; ++i)
        {
            Monster monster = SceneSingleton<Battle>.Instance.OpponentMonsters[i];

            if (!monster.Definition.BossMonster)
            {
                continue;
            }

            Skills.DefensiveSkill skill = monster.DefenseSkill;

            if ((bool)skill && skill.Ready && !monster.CombatBehaviours.Silenced)
            {
                yield return StartCoroutine(skill.Cast());
            }
        }

        List<Monster> m_monsters = SceneSingleton<Battle>.Instance.OpponentMonsters;

        // ToList builds a new list, so sorting never reorders the battle's own list.
        // OrderByDescending is stable: weights 2, 5, 2 cast as 5, then the first 2, then the
        // second.
        m_monsters = m_monsters.OrderByDescending(m => m.ActivatedSkills.SelectedSkill.SkillOrderWeight).ToList();

        m_monsters.ForEach(m => { MM.Log.Info("Skill order: {0} {1}", m.Definition.LocalizedName, m.ActivatedSkills.SelectedSkill.SkillOrderWeight); });

        for (int i = 0; i < m_monsters.Count; ++i)
        {
            Monster monster = m_monsters[i];
            Skills.ActivatedSkill skill = monster.ActivatedSkills.SelectedSkill;

            // Dead, uncharged or silenced monsters are skipped; each cast is yielded, so it
            // finishes before the next begins.
            if (!monster.Health.Dead && skill.Charged && !monster.CombatBehaviours.Silenced)
            {
                yield return StartCoroutine(CastActivatedSkill(skill));
            }
        }
    }

    public override IEnumerator PickPhase()
    {
        m_selectedMonster = null;
        m_selectedAttacker = null;

        m_selectedAttacker = SelectBestAttacker();
        // The attacker also goes into m_selectedMonster because the base AttackPhase reads it from
        // there; with no attacking monster both stay null and nothing is activated.
        m_selectedMonster = m_selectedAttacker;

        if (m_selectedAttacker)
        {
            m_battle.ActivateMonster(Player.Type.Opponent, m_selectedAttacker);
        }

        yield break;
    }

    public override IEnumerator TargetPhase()
    {
        // Overwrites m_selectedMonster with the target, which SelectedTarget returns; the base
        // attack flow keeps its own copy of the attacker.
        m_selectedMonster = SelectBestTarget();
        yield break;
    }

    public override Monster SelectedTarget
    {
        get
        {
            return m_selectedMonster;
        }
    }

    public override IEnumerator EndTurnPhase()
    {
        // Unlike the base version, this also ends the turn for defensive skills.
        yield return m_activatedSkills.TurnEnded();
        yield return m_passiveSkills.TurnEnded();
        yield return m_defensiveSkills.TurnEnded();
    }

    /// <summary>
    /// Only the first selectable behaviour triggers a search, whether or not it finds a target.
    /// Each non-selectable behaviour refreshes its targets, and the search repeats on them until
    /// one yields a target. The skill casts with the selectable target if one was found, otherwise
    /// only if a non-selectable target exists; if neither, nothing plays but both started and
    /// finished events still fire.
    /// </summary>
    private IEnumerator CastActivatedSkill(Skills.ActivatedSkill skill)
    {
        Monster bestTarget = null;
        bool hasSearchedForBestTarget = false;

        Monster nonSelectableTarget = null;
        bool hasNonSelectableBehaviour = false;

        ActiveSkillStarted(this);

        for(int i = 0; i < skill.SkillBehaviours.Count; i ++)
        {
            Skills.SkillBehaviour behaviour = skill.SkillBehaviours[i];

            //Find valid selectable targets
            if (behaviour.SelectableTarget)
            {
                //only search for the first selectable behaviour per skill
                if (bestTarget == null && !hasSearchedForBestTarget)
                {
                    List<Monster> availableTargers = new List<Monster>();
                    behaviour.Targetting.AvailableSelectableTargets(availableTargers);

                    // Whether the behaviour aims at enemies comes from its TargetMonster text
                    // containing "enemy"; the last argument is false for selectable searches and
                    // true for non-selectable ones.
                    bestTarget = SkillAI.GetBestTarget(skill, availableTargers, behaviour.Definition.TargetMonster.Contains("enemy"), false);
                    hasSearchedForBestTarget = true;
                }
            }
            //Find valid nonselectable targets
            else
            {
                behaviour.Targetting.Find(skill.CastingMonster);

                if (nonSelectableTarget == null)
                {
                    nonSelectableTarget = SkillAI.GetBestTarget(skill, behaviour.Targets, behaviour.Definition.TargetMonster.Contains("enemy"), true);
                    // Set on every attempt even when the search returns null; only a non-null
                    // target lets the skill cast under enoughWeightToCast.
                    hasNonSelectableBehaviour = true;
                }
            }
        }

        bool selectableTargetFound = hasSearchedForBestTarget && bestTarget != null;
        MM.Log.Info("Selectable Target Found? {0}", selectableTargetFound);

        bool enoughWeightToCast = hasNonSelectableBehaviour && nonSelectableTarget != null;
        MM.Log.Info("Enough Weight To Cast? {0}", enoughWeightToCast);

        if (selectableTargetFound)
        {
            // The single chosen target goes to every selectable behaviour, not only the one that
            // searched.
            for (int i = 0; i < skill.SkillBehaviours.Count; i++)
            {
                Skills.SkillBehaviour behaviour = skill.SkillBehaviours[i];
                //Add the chosen target to each selectable behaviour
                if (behaviour.SelectableTarget)
                {
                    behaviour.Targetting.AddSelectable(bestTarget);
                }
            }

            // Both cast branches run the same sequence: mark activation, start the animation, run
            // the skill, end the animation.
            skill.SkillStartActivation(skill);

            yield return StartSkillAnimSeq(skill.CastingMonster, false, false);

            yield return m_activatedSkills.ActivateSkill(skill);

            yield return EndSkillAnimSeq(skill.CastingMonster);
        }
        else if (enoughWeightToCast)
        {
            skill.SkillStartActivation(skill);

            yield return StartSkillAnimSeq(skill.CastingMonster, false, false);

            yield return m_activatedSkills.ActivateSkill(skill);

            yield return EndSkillAnimSeq(skill.CastingMonster);
        }

        ActiveSkillFinished(this);
    }

    private bool OnMonsterAboutToDie(Health health, int damage)
    {
        // The handler is replaced first with one that always returns true, so this body runs at
        // most once per Health object.
        health.AboutToDie = (a, b) => true;

        Monster opponent = null;

        // Finds the dying monster and returns true as soon as any other opponent monster is still
        // alive; the wave-over steps below run only for the last one.
        foreach (Monster monster in m_battle.OpponentMonsters)
        {
            if (monster.Health == health)
            {
                opponent = monster;
            }
            else if (!monster.Health.Dead)
            {
                return true;
            }
        }

        HumanPlayer player = m_battle.PlayerOne as HumanPlayer;

        // The human player's actions and the board are locked before the wave-over sequence is
        // queued at the end of the flow queue.
        player.LockAllActions = true;

        m_board.PushNoDarkenLock();

        BattleFlow flow = this.GetComponent<BattleFlow>();

        flow.EnqueueLast(SceneSingleton<Battle>.Instance.WaveBattleOver(BattleVictoryType.Won, opponent, damage));
        // Returns whether the battle context has another wave.
        return m_battle.BattleContext.HasNextWave;
    }

    private Monster SelectBestAttacker()
    {
        List<Monster> attackers = new List<Monster>(m_battle.OpponentMonsters.Count);
        // GetAttackingMonsters fills the list; with no attackers null is returned, so PickPhase
        // activates nothing.
        m_battle.GetAttackingMonsters(Player.Type.Opponent, attackers);

        if (attackers.Count > 0)
        {
            List<Monster> defenders = SceneSingleton<Battle>.Instance.GetAdversaryMonsters(Player.Type.Opponent);
            return MonsterAI.GetBestAttacker(attackers, defenders);
        }

        return null;
    }

    private Monster SelectBestTarget()
    {
        List<Monster> defenders = new List<Monster>(m_battle.PlayerMonsters.Count);
        m_battle.GetDefendingMonsters(Player.Type.Opponent, defenders);

        // With no defenders null is returned, which makes the base attack flow cancel the attack.
        if (defenders.Count > 0)
        {
            return MonsterAI.GetBestTarget(m_selectedAttacker, defenders);
        }

        return null;
    }
}
