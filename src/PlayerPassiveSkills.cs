/*
 * Triggers a passive skill by playing the charge animation on each behaviour's caster, then its
 * effects inside a skip guard that is disposed when they finish. Skills still Activated afterwards
 * are tracked so that TurnEnded can call TurnCast on them, dropping any that deactivate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerPassiveSkills : MonoBehaviour
{
	[SerializeField]
	private Player m_player;
	[SerializeField]
	private UnityEngine.UI.Button m_skipHitArea;

	private List<Skills.PassiveSkill> m_skills = new List<Skills.PassiveSkill>();

	public IEnumerator TriggerPassiveSkill(Skills.PassiveSkill skill)
	{
		foreach (Skills.SkillBehaviour behaviour in skill.SkillBehaviours)
		{
			AnimationPlayer animation = behaviour.CastingMonster.GetComponentInChildren<AnimationPlayer>();

			animation.Play(false, null, Constants.ChargeAnimName);
		}

		using (SpeedUpSkipGuard guard = SpeedUpSkipGuard.Create(m_skipHitArea))
		{
			SkillEffectSequencer effects = SceneSingleton<SkillEffectFactory>.Instance.GenerateEffects(skill);

			yield return effects.Play();

			effects.Destroy();
		}

		if (skill.Activated)
		{
			m_skills.Add(skill);
		}

		// Iterations are reset after every trigger, whether or not the skill stays tracked.
		skill.ResetIterations();
	}

	public IEnumerator TurnEnded()
	{
		List<Skills.PassiveSkill> m_running = new List<Skills.PassiveSkill>(m_skills);

		for (int i = 0; i < m_running.Count; ++i)
		{
			Skills.PassiveSkill skill = m_running[i];
			skill.TurnCast();

			if (!skill.Activated)
			{
				m_skills.Remove(skill);
			}
		}

		yield break;
	}
}
