/*
 * Impact visual at the target, tinted by the caster's element, that also applies the skill. Play
 * spawns the prefab at the target and turns it when the target belongs to the human player, then
 * casts. Skip casts only if Play has not, using the flag set in ApplySkill.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NukeImpactEffect : SkillEffect
{
	private bool m_skillCasted = false;
	
	public override IEnumerator Play()
	{
		GameObject effect = Instantiate(VisualEffectPrefab) as GameObject;
		Destroy(effect, DestroyTime);
		
		VisualEffectColorChanger colorChanger = effect.GetComponent<VisualEffectColorChanger>();
		if (colorChanger != null)
		{
			colorChanger.ChangeColor(m_skillBehaviour.CastingMonster.Element);
		}
		
		Monster target = m_targetOverride != null ? m_targetOverride : m_skillBehaviour.Targets[0];
		effect.transform.position = target.transform.position;
		
		// Turned 180 degrees so the impact faces the other way on the human side.
		if (target.PlayerType == Player.Type.Human)
		{
			effect.transform.Rotate(0.0f, 0.0f, 180.0f);
		}
		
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
		if (m_skillBehaviour)
		{
			// With an override, the cast goes to that one monster. Otherwise the parameterless
			// Cast is used.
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
