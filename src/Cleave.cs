/*
 * Plays each active sub-effect in list order, waiting on each, then waits EffectTime seconds and
 * calls Destroy; Skip does nothing.
 */
using System.Collections;
using UnityEngine;

public class Cleave : SkillEffect
{

    public override IEnumerator Play()
    {
        for (int i = 0; i < m_activeSubEffects.Count; ++i)
        {
            SkillEffect effect = m_activeSubEffects[i];
            yield return effect.Play();
        }
        yield return new WaitForSeconds(EffectTime);
        Destroy();
    }

    public override IEnumerator Skip()
    {
        yield break;
    }
}
