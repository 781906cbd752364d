/*
 * Group heal that casts on the caster first, then heals each other target as an expanding radius
 * reaches it. Construct builds one sub-effect per non-caster target, records its horizontal
 * distance from the caster, and sorts the list nearest first. Play grows the radius each fixed
 * step and starts the nearest pending heal once the radius covers its distance. When none are
 * left, it waits EffectTime, ends the cast and destroys the sub-effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Skills;

public class GroupHeal : SkillEffect
{
	/// <summary>
	/// Pairs a per-target heal with its x distance from the caster, which is the radius at which it
	/// fires.
	/// </summary>
	private class SecondaryHeal
	{
		public float Position;
		public SkillEffect Effect;
	}
	
	private List<SecondaryHeal> m_secondaryHeals;
	private int m_targetCount;
	private float m_radius;
	
	[SerializeField]
	private float m_healRadiusSpeed = 1.0f;

	public override SkillEffect Construct(SkillBehaviour skillBehaviour)
	{
		m_skillBehaviour = skillBehaviour;
		m_targetCount = m_skillBehaviour.Targets.Count;
		m_secondaryHeals = new List<SecondaryHeal>(m_targetCount);
		m_activeSubEffects = new List<SkillEffect>(m_targetCount);
		// Only the first configured sub-effect is used, as a template. Each target gets its own
		// clone, bound to it through the target-override Construct.
		SkillEffect baseSkillEffect = m_subEffects[0];
		
		Monster castingMonster = m_skillBehaviour.CastingMonster;
		float origin = m_skillBehaviour.CastingMonster.transform.position.x;
		
		for (int i = 0; i < m_targetCount; ++i)
		{
			Monster target = m_skillBehaviour.Targets[i];
			
			// The caster is skipped here because Play casts on it directly.
			if (target == castingMonster)
			{
				continue;
			}
			
			SkillEffect secondaryEffect = Object.Instantiate(baseSkillEffect).Construct(m_skillBehaviour, target);
			SecondaryHeal secondaryHeal = new SecondaryHeal();
			secondaryHeal.Effect = secondaryEffect;
			// Distance is measured along x only. For example, a caster at x=2 and a target at x=-1
			// give 3.
			secondaryHeal.Position = Mathf.Abs(origin - m_skillBehaviour.Targets[i].transform.position.x);
			m_secondaryHeals.Add(secondaryHeal);
			m_activeSubEffects.Add(secondaryEffect);
		}
		
		m_secondaryHeals.Sort( (SecondaryHeal x, SecondaryHeal y) =>
		{
			return x.Position.CompareTo(y.Position);
		});
		
		return this;
	}

	public override IEnumerator Play()
	{
		GameObject effect = Instantiate(VisualEffectPrefab) as GameObject;
		Destroy(effect, DestroyTime);
		effect.transform.position = m_skillBehaviour.CastingMonster.transform.position;
		
		// CAST :)
		m_skillBehaviour.Cast(m_skillBehaviour.CastingMonster);
		
		// At most one heal starts per fixed step, even when the radius already covers several
		// targets.
		while (m_secondaryHeals.Count > 0)
		{
			// m_radius is never reset, so a second Play would start from the previous radius.
			m_radius += m_healRadiusSpeed * Time.deltaTime;
			
			SecondaryHeal secondaryHeal = m_secondaryHeals[0];
			if (m_radius >= secondaryHeal.Position)
			{
				m_skillBehaviour.CastingMonster.StartCoroutine(secondaryHeal.Effect.Play());
				m_secondaryHeals.Remove(secondaryHeal);
			}
			
			m_secondaryHeals.Sort( (SecondaryHeal x, SecondaryHeal y) =>
			{
				return x.Position.CompareTo(y.Position);
			});
			
			yield return new WaitForFixedUpdate();
		}
		
		yield return new WaitForSeconds(EffectTime);
		
		m_skillBehaviour.CastEnded();
		m_secondaryHeals.Clear();
		Destroy();
	}
	
	public override IEnumerator Skip()
	{
		yield break;
	}
}
