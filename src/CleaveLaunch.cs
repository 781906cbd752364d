/*
 * Launch stage of a cleave: when an attack effect is set, runs its Attack with the main target's
 * full, possibly critical damage; otherwise ends at once.
 */
using System.Collections;

public class CleaveLaunch : SkillEffect
{
    public CleaveLaunch()
        : base()
    {
    }

    public override IEnumerator Play()
    {
        CleaveContext context = m_skillEffectContext as CleaveContext;

        if (context.AttackEffect == null)
        {
            yield break;
        }

        // Launch attacker towards the defender to simulate an attack
        float damage = context.CalculateDamageFunction(context.Target, context.GemCount, context.Critical, 1.0f);
        yield return context.AttackEffect.Attack(context.CastingMonster, context.Target, damage, context.Critical);
    }

    public override IEnumerator Skip()
    {
        yield break;
    }
}
