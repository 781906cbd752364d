/*
 * Holds the effects built for one activation and plays them in order. Play first activates the
 * skill, when one was given, then runs each effect as a nested coroutine, so each starts only
 * after the previous Play ends. Destroy tears down each effect's sub-effects and then the effect
 * object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Skills;

public class SkillEffectSequencer
{
	private ISkill m_activatedSkill;
	private List<SkillEffect> m_skillEffects = new List<SkillEffect>();
	
	public SkillEffectSequencer()
	{
		
	}
	
	public SkillEffectSequencer(ISkill skill)
	{
		m_activatedSkill = skill;
	}
	
	public void Add(SkillEffect effect)
	{
		m_skillEffects.Add(effect);
	}
	
	public void Destroy()
	{
		for (int i = 0; i < m_skillEffects.Count; ++i)
		{
			m_skillEffects[i].Destroy();
			GameObject.Destroy(m_skillEffects[i]);
		}
		m_skillEffects.Clear();
	}

	public IEnumerator Play()
	{	
		// A sequencer built from a context has no skill, so it plays its effects without
		// activating anything.
		if (m_activatedSkill != null)
		{
			m_activatedSkill.Activate();
		}
		
		for (int i = 0; i < m_skillEffects.Count; ++i)
		{
			SkillEffect effect = m_skillEffects[i];
			
			yield return effect.Play();
		}
	}
	
	public IEnumerator Skip()
	{
		yield break;
	}
}
