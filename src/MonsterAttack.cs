/*
 * Holds one monster's pending attack: Charge and CalculateCrit build up gem count and critical
 * state, PrepareAttack predicts a final blow, and the Attack coroutine plays the hit. m_gemCount,
 * m_crit, m_finalBlow and m_cleaveContext are shared across these calls, so PrepareAttack comes
 * before Attack, and Reset clears charge and critical afterwards. CalculateDamage matches
 * CalculateDamageDelegate, so cleave logic scores each target with the same formula.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Monster))]
public class MonsterAttack : MonoBehaviour
{
    public delegate float CalculateDamageDelegate(Monster target, int gemCount, bool crit, float cleaveModifier);

    public Action<bool> MonsterAttacking = (a) => { return; };
    public Action CriticalAttack = () => { return; };
    public Action AttackChargeChanged = () => { return; };

    [SerializeField] private Monster m_monster;

    private int m_gemCount;
    private bool m_crit;
    private bool m_finalBlow;
    private CleaveContext m_cleaveContext;

    public bool Critical
    {
        get { return m_crit; }
    }

    /// <summary>
    /// A preview that ignores armour and element: damage 10 with 4 gems, a critical and
    /// DoubleStrike 1.5 gives (10 + 4) × 2 × 1.5 = 42.
    /// </summary>
    public float AttackPower
    {
        get
        {
            float damage = m_monster.Stats.CalculatedDamage;
            float critical = (m_crit) ? 2.0f : 1.0f;
            float doubleStrike = (m_monster.CombatBehaviours.DoubleStrike > 0.0f) ? m_monster.CombatBehaviours.DoubleStrike : 1.0f;

            return (damage + m_gemCount) * critical * doubleStrike;
        }
    }

    public void Charge(int gemCount)
    {
        m_gemCount += gemCount;
        
        AttackChargeChanged();
    }

    /// <summary>
    /// Rolls only while no critical is pending; float Random.Range includes both ends, so a chance
    /// of 0.2 crits on any roll up to 0.2. A success stays set until Reset.
    /// </summary>
    public void CalculateCrit()
    {
        MM.Log.DebugYellow("TRYING TO CRIT");
        
        if (!m_crit && NUF.CriticalEnabled())
        {
            float chance = m_monster.Stats.CalculatedCriticalChance;
            float random = UnityEngine.Random.Range(0.0f, 1.0f);

            m_crit = (random <= chance);

            if (m_crit)
            {
                MM.Log.DebugRed("Critical activated by: {0}", m_monster.Definition.LocalizedName);
                CriticalAttack();
            }
        }
    }

    private float CalculateDamage(Monster target, int gemCount, bool crit, float cleaveModifier = 1.0f)
    {
        Battle battle = Battle.Instance;

        float attackerAttack = m_monster.Stats.CalculatedDamage;
        float defenderArmour = target.Stats.CalculatedArmour;

        float critMultiplier = 1.0f;
        float elementMultiplier = m_monster.Element.Multiplier(target.Element);
        float evadingMultiplier = 1.0f;
        float doubleStrikeMultiplier = 1.0f;

        if (crit)
        {
            critMultiplier = 2.0f;
        }

        if (target.CombatBehaviours.Evading > 0.0f)
        {
            evadingMultiplier = target.EvadingReductionMultiplier;
        }

        if (m_monster.CombatBehaviours.DoubleStrike > 0.0f)
        {
            doubleStrikeMultiplier = m_monster.CombatBehaviours.DoubleStrike;
        }

        // Armour is subtracted from attack with a floor of zero before gems are added: attack 10
        // against armour 12 with 5 gems gives 5, and a double element multiplier with a critical
        // makes 20.
        float armourReduction = Mathf.Max(0.0f, attackerAttack - defenderArmour);
        float damage = (armourReduction + (float)gemCount) * elementMultiplier * critMultiplier * cleaveModifier * evadingMultiplier * doubleStrikeMultiplier;

        // The NUF battle checks override the result: in the first, a full-health target is never
        // killed, at worst left on 1; in the second, opponents always take at least their current
        // health while human monsters are left on at least 1; in the third, human monsters are
        // left on at least 1.
        if (NUF.FirstBattle() && target.Health.CurrentHealth == (int)target.Health.MaxHealth)
        {
            if (damage >= target.Health.CurrentHealth)
            {
                damage = target.Health.CurrentHealth - 1;
            }
        }
        else if (NUF.SecondBattle())
        {
            if (target.PlayerType == Player.Type.Opponent)
            {
                if (damage < target.Health.CurrentHealth)
                {
                    damage = target.Health.CurrentHealth;
                }
            }
            else if (target.PlayerType == Player.Type.Human)
            {
                if (damage >= target.Health.CurrentHealth)
                {
                    damage = target.Health.CurrentHealth - 1;
                }
            }
        }
        else if (NUF.ThirdBattle())
        {
            if (target.PlayerType == Player.Type.Human)
            {
                if (damage >= target.Health.CurrentHealth)
                {
                    damage = target.Health.CurrentHealth - 1;
                }
            }
        }

        MM.Log.DebugRed("-----CalculateDamage-----");
        MM.Log.DebugRed("[attacker: {0}] [target: {1}]", m_monster.Definition.LocalizedName, target.Definition.LocalizedName);
        MM.Log.DebugRed("[gemCount: {0}] [baseDamage: {1}] [armourReduction: {2}] [critMultiplier: {3}] [elementMultiplier: {4}] [cleaveModifier:{5}] [evadingMultiplier:{6}] [doubleStrikeMultiplier:{7}] [finalDamage:{8}]", gemCount, attackerAttack, defenderArmour, critMultiplier, elementMultiplier, cleaveModifier, evadingMultiplier, doubleStrikeMultiplier, damage);

        // This debug flag forces every hit to 1 after all other rules.
        if (DebugScreen.DamageIsReduced)
        {
            damage = 1;
        }

        return damage;
    }

    public float GetFinalAttackDamage(Monster target)
    {
        return CalculateDamage(target, m_gemCount, m_crit);
    }

    /// <summary>
    /// Rolls the critical first so the prediction and the later Attack use the same flag. With a
    /// next wave pending it returns false at once. Without cleave, a final blow needs damage
    /// strictly above the target's health and exactly one living adversary.
    /// </summary>
    public bool PrepareAttack(Monster target, List<Monster> adverseries)
    {
        CalculateCrit();

        if(Battle.Instance.BattleContext.HasNextWave)
        {
            return false;
        }

        if (m_monster.CombatBehaviours.Cleave > 0.0f)
        {
            m_cleaveContext = new CleaveContext(m_monster, target, adverseries, m_gemCount, m_crit, CalculateDamage);
            m_finalBlow = m_cleaveContext.WillKillAllMonster();
        }
        else
        {
            float damage = CalculateDamage(target, m_gemCount, m_crit);

            if (target.Health.CurrentHealth < damage)
            {
                int monstersAlive = 0;

                for (int i = 0; i < adverseries.Count; ++i)
                {
                    if (adverseries[i].Health.Alive)
                    {
                        monstersAlive++;
                    }
                }

                m_finalBlow = monstersAlive == 1;
            }
        }

        return m_finalBlow;
    }

    /// <summary>
    /// A dead attacker just clears its charge. Damage is recomputed below from the current gem
    /// count and critical flag.
    /// </summary>
    public IEnumerator Attack(MonsterAttackEffect effect, Monster target, List<Monster> adverseries)
    {
        if (m_monster.Health.Dead)
        {
            Reset();
            yield break;
        }
            

        Battle battle = Battle.Instance;

        if (m_monster.CombatBehaviours.Cleave > 0.0f)
        {
            // The cleave context from PrepareAttack is kept only for a final blow on an opponent;
            // otherwise it is rebuilt with the attack effect.
            if (target.PlayerType != Player.Type.Opponent || !m_finalBlow)
            {
                m_cleaveContext = new CleaveContext(m_monster, target, adverseries, m_gemCount, m_crit, CalculateDamage, effect);
            }

            SkillEffectSequencer cleaveEffect = SkillEffectFactory.Instance.GenerateEffects("CLEAVE", m_cleaveContext);

            yield return cleaveEffect.Play();
        }
        else
        {
            float damage = CalculateDamage(target, m_gemCount, m_crit);

            // A final blow on an opponent skips the effect's attack and finish animations and
            // applies damage directly.
            if (target.PlayerType == Player.Type.Opponent && m_finalBlow)
            {
                yield return battle.AttackMonster(m_monster, target, damage, false, m_crit);
            }
            else
            {
                yield return effect.Attack(m_monster, target, damage, m_crit);

                yield return battle.AttackMonster(m_monster, target, damage, false, m_crit);
                
                yield return effect.FinishAttack();
            }
        }
    }

    /// <summary>
    /// Clears charge and critical; m_finalBlow and the cleave context are left as they are.
    /// </summary>
    public void Reset()
    {
        m_gemCount = 0;
        m_crit = false;
    }
}
