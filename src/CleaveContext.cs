/*
 * Holds what a cleave attack needs and computes its damage. The main target takes a hit that may
 * be critical, with 1.0 as the last argument. Every other living AOE target except the caster and
 * the main target takes a non-critical hit, with CastingMonster.CombatBehaviours.Cleave passed in
 * that place. WillKillAllMonster predicts the outcome without changing health, and ApplyDamage
 * applies the same calculation.
 */
using System.Collections;
using System.Collections.Generic;

public class CleaveContext : SkillEffectContext
{
    public Monster CastingMonster;
    public Monster Target;
    public List<Monster> AOETargets;
    public int GemCount;
    public bool Critical;

    public MonsterAttack.CalculateDamageDelegate CalculateDamageFunction;
    public MonsterAttackEffect AttackEffect;

    public CleaveContext(Monster caster, Monster target, List<Monster> aoeTargets, int gemCount, bool crit, MonsterAttack.CalculateDamageDelegate calculateDamage, MonsterAttackEffect attackEffect = null)
    {
        CastingMonster              = caster;
        Target                      = target;
        AOETargets                  = aoeTargets;
        GemCount                    = gemCount;
        Critical                    = crit;
        CalculateDamageFunction     = calculateDamage;
        AttackEffect                = attackEffect;
    }

    /// <summary>
    /// Returns false at the first splash target that would survive its splash hit; for example,
    /// health 50 against 40 damage gives false. Dead, caster and main-target entries are skipped,
    /// so with none left only the main-target check decides.
    /// </summary>
    public bool WillKillAllMonster()
    {
        for (int i = 0; i < AOETargets.Count; ++i)
        {
            Monster aoeTarget = AOETargets[i];
            if (aoeTarget.Health.Dead ||
                aoeTarget == CastingMonster ||
                aoeTarget == Target)
            {
                continue;
            }

            float damage = CalculateDamageFunction(aoeTarget, GemCount, false, CastingMonster.CombatBehaviours.Cleave);
            if(aoeTarget.Health.CurrentHealth > damage)
            {
                return false;
            }
        }

        float targetDamage = CalculateDamageFunction(Target, GemCount, Critical, 1.0f);
        return Target.Health.CurrentHealth <= targetDamage;
    }

    /// <summary>
    /// Each splash hit is applied at once and followed by a cleave notification. The main hit is
    /// yielded last through Battle.AttackMonster, so splash targets always take damage first.
    /// </summary>
    public IEnumerator ApplyDamage()
    {
        for (int i = 0; i < AOETargets.Count; ++i)
        {
            Monster aoeTarget = AOETargets[i];
            if (aoeTarget.Health.Dead ||
                aoeTarget == CastingMonster ||
                aoeTarget == Target)
            {
                continue;
            }

            float cleaveDamage = CalculateDamageFunction(aoeTarget, GemCount, false, CastingMonster.CombatBehaviours.Cleave);
            aoeTarget.Attack(CastingMonster, cleaveDamage, true);
            SkillBehaviourNotifier.Instance.InvokeCastingCleave(CastingMonster, aoeTarget);
        }

        float damage = CalculateDamageFunction(Target, GemCount, Critical, 1.0f);
        yield return Battle.Instance.AttackMonster(CastingMonster, Target, damage, true, Critical);
    }
}
