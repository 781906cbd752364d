using System.Collections.Generic;

/// <summary>
/// The computer's choice of a skill's target, weighed as MonsterAI weighs attack targets but with
/// the skill definition of the behaviour's skill type against the enemy or the caster's own team.
/// A target the player would have to choose is always taken when there is one; a skill whose
/// behaviour finds its own targets is cast only when its best target weighs at least the
/// definition's MinimumWeight.
/// </summary>
public static class SkillAI
{
	public static Monster GetBestTarget(Skills.ActivatedSkill skill, List<Monster> targets, bool enemy, bool nonSelectable)
	{
		DefinitionSkill definition = null;

		for (int i = 0; i < skill.SkillBehaviours.Count && definition == null; ++i)
		{
			Skills.SkillBehaviour behaviour = skill.SkillBehaviours[i];
			definition = enemy ? behaviour.DefinitionBestSkillEnemyTeam : behaviour.DefinitionBestSkillSelfTeam;
		}

		Monster best = null;
		float bestWeight = float.MinValue;

		for (int i = 0; i < targets.Count; ++i)
		{
			Monster target = targets[i];
			float weight = MonsterAI.Weigh(definition, target, targets, MonsterAI.Matchup(skill.CastingMonster, target));

			if (weight > bestWeight)
			{
				best = target;
				bestWeight = weight;
			}
		}

		if (nonSelectable && best != null && definition != null && bestWeight < definition.MinimumWeight)
		{
			return null;
		}

		return best;
	}
}
