/*
 * Animates copying the target's activated skill icon onto the caster's card, then casts. Play runs
 * three phases on a spawned prefab: it scales up at the target's icon, moves to the caster's icon,
 * and then shrinks to zero. The caster's icon sprite is replaced between the move and the shrink.
 * Each phase advances t from 0 to 1 by deltaTime times a speed and maps t through an animation
 * curve.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillCloneEffect : SkillEffect
{
	/// <summary>
	/// Each curve maps phase progress, 0 to 1, to the interpolation factor passed to Lerp.
	/// </summary>
	[SerializeField]
	private AnimationCurve m_curveMovement;
	
	[SerializeField]
	private AnimationCurve m_curveScale1;
	
	[SerializeField]
	private AnimationCurve m_curveScale2;
	
	[SerializeField]
	private float m_speedScale1;
	
	[SerializeField]
	private float m_speedScale2;
	
	[SerializeField]
	private float m_speedMove;
	
	[SerializeField]
	private float m_scaleStart;
	
	[SerializeField]
	private float m_scaleEnd;
	
	public override IEnumerator Play()
	{
		GameObject effect = Instantiate(VisualEffectPrefab) as GameObject;
		Destroy(effect, DestroyTime);
		
		Monster target = m_skillBehaviour.Targets[0];
		
		Vector3 start = target.MonstersCard.ActivatedSkill.Icon.transform.position;
		Vector3 end = m_skillBehaviour.CastingMonster.MonstersCard.ActivatedSkill.Icon.transform.position;
		Vector3 scaleStart = new Vector3(m_scaleStart, m_scaleStart, m_scaleStart);
		Vector3 scaleEnd = new Vector3(m_scaleEnd, m_scaleEnd, m_scaleEnd);
		
		effect.transform.position = start;
		effect.transform.localScale = scaleStart;
			
		// The prefab needs a SpriteRenderer in its children, which receives the target's icon
		// sprite.
		SpriteRenderer icon = effect.GetComponentInChildren<SpriteRenderer>();
		icon.sprite = target.MonstersCard.ActivatedSkill.Icon.sprite;
		
		// With a speed of 2, a phase lasts about half a second. A speed of zero or less keeps t
		// below 1, so the phase never ends.
		float t = 0;
		while(t < 1)
		{
			t += Time.deltaTime * m_speedScale1;
			effect.transform.localScale = Vector3.Lerp (scaleStart, scaleEnd, m_curveScale1.Evaluate(t));
			yield return null;
		}
		
		t = 0;
		while(t < 1)
		{
			t += Time.deltaTime * m_speedMove;
			effect.transform.position = Vector3.Lerp(start, end, m_curveMovement.Evaluate(t));
			yield return null;
		}
		
		// The sprite changes only after the move phase, so the icon switches as the clone arrives.
		m_skillBehaviour.CastingMonster.MonstersCard.ActivatedSkill.Icon.sprite = target.MonstersCard.ActivatedSkill.Icon.sprite;
		
		t = 0;
		while(t < 1)
		{
			t += Time.deltaTime * m_speedScale1;
			// Shrinks from scaleEnd to zero, timed by m_speedScale1 and shaped by m_curveScale2.
			effect.transform.localScale = Vector3.Lerp (scaleEnd, Vector3.zero, m_curveScale2.Evaluate(t));
			yield return null;
		}

		yield return new WaitForSeconds(EffectTime);
		
		// The cast comes last, after all three phases and the EffectTime wait.
		m_skillBehaviour.Cast();
	}
	
	public override IEnumerator Skip()
	{
		yield break;
	}
}
