/*
 * Heal visual on the target (the override if set, otherwise the first target) that applies the
 * skill as soon as Play starts. ApplySkill sets m_skillCasted, so Skip casts only when Play has
 * not already done so.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Skills;

public class SelfHeal : SkillEffect 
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
		// The flag is set before the behaviour check, so Skip will not try again even when no
		// behaviour was present.
		m_skillCasted = true;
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
