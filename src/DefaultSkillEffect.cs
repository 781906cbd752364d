/*
 * Generic skill effect that casts its skill behaviour, on the override target if one is set, and
 * then waits EffectTime. Skip casts only if nothing has been cast yet.
 */
using System.Collections;
using UnityEngine;

public class DefaultSkillEffect : SkillEffect
{
    private bool m_skillCasted = false;

    public DefaultSkillEffect()
        : base()
    {
    }

    public override IEnumerator Play()
    {
        ApplySkill();
        yield return new WaitForSeconds(EffectTime);
    }

    public override IEnumerator Skip()
    {
        if(!m_skillCasted)
        {
            ApplySkill();
        }
        yield break;
    }

    public void ApplySkill()
    {
        // Set before casting so that a later Skip never casts a second time.
        m_skillCasted = true;

        if (m_skillBehaviour)
        {
            if (m_targetOverride != null)
            {
                m_skillBehaviour.Cast(m_targetOverride, false);
            }
            else
            {
                m_skillBehaviour.Cast(false);
            }
        }
    }
}
