/*
 * Plays its sub-effects one after another, each finishing before the next starts. It then waits
 * EffectTime, ends the cast and destroys the sub-effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NukeEffect : SkillEffect 
{
	public override IEnumerator Play()
	{
		for (int i = 0; i < m_activeSubEffects.Count; ++i)
		{
			SkillEffect effect = m_activeSubEffects[i];
			// Yielding the enumerator makes Unity run it as a nested coroutine and resume here
			// once it completes.
			yield return effect.Play();
		}
		
		yield return new WaitForSeconds(EffectTime);

		m_skillBehaviour.CastEnded();
		Destroy();
	}
	
	public override IEnumerator Skip()
	{
		yield break;
	}
}
