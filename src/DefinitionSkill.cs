using System;

/// <summary>
/// The weights for picking a skill's target among one team, per skill type and difficulty. A
/// skill that finds its own targets is cast only when its best target weighs MinimumWeight or more.
/// </summary>
[Serializable]
public class DefinitionSkill : AI.Definition
{
	public AI.SkillType SkillType;
	public float MinimumWeight;
}
