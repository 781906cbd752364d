/*
 * Per-target heal visual that spawns its prefab on the target and applies the cast at once. The
 * target is the override when set, otherwise the behaviour's first target. ApplySkill records that
 * the cast happened, so Skip casts only if Play never did.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Skills;

public class GroupHealSecondary : SkillEffect
{
	private bool m_skillCasted = false;
	
	public override IEnumerator Play()
	{
		GameObject effect = Instantiate(VisualEffectPrefab) as GameObject;
		Destroy(effect, DestroyTime);
		
		Monster target = m_targetOverride != null ? m_targetOverride : m_skillBehaviour.Targets[0];
		effect.transform.position = target.transform.position;
		
		ApplySkill();
		
		yield return new WaitForSeconds(EffectTime);
	}
	
	public override IEnumerator Skip()
	{
		if (!m_skillCasted)
		{
			ApplySkill();
		}
		yield break;
	}

	public void ApplySkill()
	{
		m_skillCasted = true;
		// Without a behaviour the flag is still set, but nothing is cast.
		if (m_skillBehaviour)
		{
			if (m_targetOverride != null)
			{
				m_skillBehaviour.Cast(m_targetOverride);
			}
			else
			{
				m_skillBehaviour.Cast();
			}
		}
	}
}
