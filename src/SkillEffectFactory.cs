/*
 * Scene-level builder that turns a skill into a sequence of runtime effects. For each
 * SkillBehaviour it looks up an effect by the definition's identifier, clones it, constructs it
 * with that behaviour and adds it in behaviour order. The second overload builds a single effect
 * by name with a context, with no skill to activate.
 */
using System;
using UnityEngine;
using Skills;

public class SkillEffectFactory : SceneSingleton<SkillEffectFactory>
{
	[SerializeField]
	private Definitions.SkillEffectsDatabase m_effectDatabase;

	public SkillEffectSequencer GenerateEffects(ISkill skill)
	{
		SkillEffectSequencer skillEffects = new SkillEffectSequencer(skill);
		
		for (int i = 0; i < skill.SkillBehaviours.Count; ++i)
		{
			SkillBehaviour skillBehaviour = skill.SkillBehaviours[i];
			// GetEffect returns the database default when no identifier matches, so a behaviour is
			// skipped only if that default is also unset.
			SkillEffect skillEffect = m_effectDatabase.GetEffect(skillBehaviour.Definition.Identifier);
			
			if (skillEffect)
			{
				// The clone, not the database asset, is what Construct changes.
				SkillEffect effect = UnityEngine.Object.Instantiate(skillEffect);
				
				if (effect)
				{
					effect.Construct(skillBehaviour);
					skillEffects.Add(effect);
				}
			}
		}
		
		return skillEffects;
	}
	
	public SkillEffectSequencer GenerateEffects(string skillName, SkillEffectContext context)
	{
		SkillEffectSequencer skillEffects = new SkillEffectSequencer();
		
		SkillEffect skillEffect = m_effectDatabase.GetEffect(skillName);
		
		if (skillEffect)
		{
			SkillEffect effect = UnityEngine.Object.Instantiate(skillEffect);
			
			if (effect)
			{
				effect.Construct(context);
				skillEffects.Add(effect);
			}
		}
		
		return skillEffects;
	}
}
