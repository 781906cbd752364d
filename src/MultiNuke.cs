/*
 * Fires one sub-effect per target in order of absolute x position, with configurable pauses
 * between shots. Construct clones the first sub-effect once per target, binds each clone to its
 * target, and sorts them by |x|. Play starts each clone on the caster as its own coroutine,
 * pausing between them where a delay is set. It then waits EffectTime, ends the cast and destroys
 * the sub-effects.
 */
using System.Collections;
using System.Collections.Generic;
using Skills;
using UnityEngine;

public class MultiNuke : SkillEffect
{
	private class NukeInfo
	{
		public float Position;
		public SkillEffect Effect;
	}
	
	private int m_targetCount;
	private List<NukeInfo> m_nukes;
	
	/// <summary>
	/// Seconds to pause after the nuke at the same index. A missing entry means no pause.
	/// </summary>
	[SerializeField]
	private List<float> m_delayAfterNuke = new List<float>();

	public override SkillEffect Construct(SkillBehaviour skillBehaviour)
	{
		m_skillBehaviour = skillBehaviour;
		m_targetCount = m_skillBehaviour.Targets.Count;
		m_nukes = new List<NukeInfo>(m_targetCount);
		m_activeSubEffects = new List<SkillEffect>(m_targetCount);
		SkillEffect baseSkillEffect = m_subEffects[0];
		
		for (int i = 0; i < m_targetCount; ++i)
		{
			SkillEffect secondaryEffect = Object.Instantiate(baseSkillEffect).Construct(m_skillBehaviour, m_skillBehaviour.Targets[i]);
			NukeInfo nukeInfo = new NukeInfo();
			nukeInfo.Effect = secondaryEffect;
			// This is absolute world x, not distance from the caster. For example, targets at x=-3
			// and x=1 fire in the order 1, then -3.
			nukeInfo.Position = Mathf.Abs(m_skillBehaviour.Targets[i].transform.position.x);
			m_nukes.Add(nukeInfo);
			m_activeSubEffects.Add(secondaryEffect);
		}
		
		m_nukes.Sort( (NukeInfo x, NukeInfo y) =>
		{
			return x.Position.CompareTo(y.Position);
		});
		
		return this;
	}
	
	public override IEnumerator Play()
	{	
		for (int i = 0; i < m_nukes.Count; ++i)
		{
			// START :)
			m_skillBehaviour.CastingMonster.StartCoroutine(m_nukes[i].Effect.Play());
			
			// Delay i follows nuke i, and there is never a pause after the last nuke. For example,
			// with 3 targets and delays [0.2, 0.5, 0.9], the pauses are 0.2 and 0.5, and 0.9 is
			// not used.
			if (i < m_delayAfterNuke.Count && m_targetCount > 1 && i + 1 != m_targetCount)
			{
				yield return new WaitForSeconds(m_delayAfterNuke[i]);
			}
		}
		
		yield return new WaitForSeconds(EffectTime);
		
		m_skillBehaviour.CastEnded();
		m_nukes.Clear();
		Destroy();
	}
	
	public override IEnumerator Skip()
	{
		yield break;
	}
}
