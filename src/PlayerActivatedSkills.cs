using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays an activated skill's effects only while its caster is alive, and keeps skills with
/// CastsPerTurn that stay Activated; TurnEnded calls TurnCast on each and drops those no longer
/// Activated.
/// </summary>
public class PlayerActivatedSkills : MonoBehaviour
{
	public System.Action<Skills.ActivatedSkill> SkillActivated = (a) => { };
	private List<Skills.ActivatedSkill> m_persistantSkills = new List<Skills.ActivatedSkill>();

	public IEnumerator ActivateSkill(Skills.ActivatedSkill skill)
	{
		Monster caster = skill.CastingMonster;

		if (caster.Health.Alive)
		{
			SkillActivated(skill);

			SkillEffectSequencer effects = SceneSingleton<SkillEffectFactory>.Instance.GenerateEffects(skill);

			yield return effects.Play();

			effects.Destroy();

			// The Contains check keeps each skill listed once.
			if (skill.CastsPerTurn && skill.Activated && !m_persistantSkills.Contains(skill))
			{
				m_persistantSkills.Add(skill);
			}
		}
	}

	public IEnumerator TurnEnded()
	{
		// Iterates a copy so removing from the tracked list does not disturb the loop.
		List<Skills.ActivatedSkill> m_running = new List<Skills.ActivatedSkill>(m_persistantSkills);

		for (int i = 0; i < m_running.Count; ++i)
		{
			Skills.ActivatedSkill skill = m_running[i];
			skill.TurnCast();

			if (!skill.Activated)
			{
				m_persistantSkills.Remove(skill);
			}
		}

		yield break;
	}
}
