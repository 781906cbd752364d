/*
 * Draws a beam from the caster toward the target, tinted by the caster's element. The prefab is
 * rotated about z by the angle from straight up and stretched in y, so the slanted beam still
 * spans the vertical gap. This effect does not cast the skill.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NukeFiringEffect : SkillEffect
{		
	public override IEnumerator Play()
	{
		GameObject effect = Instantiate(VisualEffectPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		Destroy(effect, DestroyTime);
		
		VisualEffectColorChanger colorChanger = effect.GetComponent<VisualEffectColorChanger>();
		if (colorChanger != null)
		{
			colorChanger.ChangeColor(m_skillBehaviour.CastingMonster.Element);
		}
		
		Monster target = m_skillBehaviour.Targets[0];
		if (m_targetOverride != null)
		{
			target = m_targetOverride;
		}
		Vector2 castingPosition = m_skillBehaviour.CastingMonster.transform.position;
		Vector2 targetPosition = target.transform.position;
		
		Vector2 direction = targetPosition - castingPosition;
		// Vector2.Angle is unsigned, ranging from 0 to 180 degrees.
		float angle = Vector2.Angle(Vector2.up, direction);
				
		// Dividing by the cosine keeps the vertical reach constant: 60 degrees gives a scale of 2,
		// and angles near 90 degrees give very large scales.
		float scale = Mathf.Abs(1f / Mathf.Cos(angle * Mathf.Deg2Rad));
		effect.transform.localScale = new Vector3(1, scale, 1);
		
		// The sign is added here because the angle is unsigned. A positive z rotation turns
		// counterclockwise, so a target to the right needs a negative angle.
		if (castingPosition.x < targetPosition.x)
		{
			angle *= -1.0f;
		}
		
		effect.gameObject.transform.Rotate(0.0f, 0.0f, angle);
		
		effect.transform.position = m_skillBehaviour.CastingMonster.transform.position;
		
		yield return new WaitForSeconds(EffectTime);
	}
	
	public override IEnumerator Skip()
	{
		yield break;
	}
}
