/*
 * Heals every target at the same moment. Construct clones the first sub-effect once per target,
 * each bound to that target. Play starts all of them in parallel on the caster, waits EffectTime,
 * ends the cast and destroys them.
 */
using System.Collections;
using Skills;
using System.Collections.Generic;
using UnityEngine;

public class HealTarget : SkillEffect
{
	private bool m_skillCasted = false;

	private int m_targetCount;

	public override SkillEffect Construct(SkillBehaviour skillBehaviour)
	{
		m_skillBehaviour = skillBehaviour;
		m_targetCount = m_skillBehaviour.Targets.Count;
		m_activeSubEffects = new List<SkillEffect>(m_targetCount);
		SkillEffect baseSkillEffect = m_subEffects[0];
		
		for (int i = 0; i < m_targetCount; ++i)
		{
			SkillEffect secondaryEffect = Object.Instantiate(baseSkillEffect).Construct(m_skillBehaviour, m_skillBehaviour.Targets[i]);
			m_activeSubEffects.Add(secondaryEffect);
		}
		
		return this;
	}

	public override IEnumerator Play()
	{
		for (int i = 0; i < m_activeSubEffects.Count; ++i)
		{
			// Each clone runs as its own coroutine on the caster, so every target's heal begins in
			// the same frame rather than one after another.
			m_skillBehaviour.CastingMonster.StartCoroutine(m_activeSubEffects[i].Play());
		}
		
		yield return new WaitForSeconds(EffectTime);
		
		m_skillBehaviour.CastEnded();
		Destroy();
		
		yield break;
	}

	public override IEnumerator Skip()
	{
		yield break;
	}
}
