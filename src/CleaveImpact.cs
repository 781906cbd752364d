/*
 * Impact stage of a cleave: spawns the pooled visual effect and places it at the cleave locator of
 * the target's side. It then applies the cleave damage and, when an attack effect is set, finishes
 * that attack.
 */
using System.Collections;
using UnityEngine;

public class CleaveImpact : SkillEffect
{
    public CleaveImpact()
        : base()
    {
    }

    public override IEnumerator Play()
    {
        CleaveContext context = m_skillEffectContext as CleaveContext;

        GameObject effect = ObjectPool.Instance.Spawn(VisualEffectPrefab);
        ObjectPool.Instance.Despawn(effect, DestroyTime);

        // Human targets use the player's battle positions and all others use the opponent's;
        // portrait locators are chosen when the screen is taller than it is wide.
        MonsterBattlePositions2 battlePosition = context.Target.PlayerType == Player.Type.Human ? 
            BattleAnimSequences.Instance.PlayerBattlePosition : BattleAnimSequences.Instance.OpponentBattlePosition;
        
        Transform cleavePosition = Screen.width < Screen.height ? battlePosition.PortraitActionPositions.CleaveLocator : battlePosition.LandscapeActionPositions.CleaveLocator;

        effect.transform.position = cleavePosition.position;
        effect.transform.rotation = cleavePosition.rotation;
        effect.SetActive(true);

        // The damage is yielded before FinishAttack, so the attack effect ends only after every
        // hit has been applied.
        yield return context.ApplyDamage();
        if(context.AttackEffect != null)
        {
            yield return context.AttackEffect.FinishAttack();
        }
    }

    public override IEnumerator Skip()
    {
        yield break;
    }
}
