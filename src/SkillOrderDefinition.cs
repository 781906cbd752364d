using System;

/// <summary>
/// The order in which the computer casts a skill type at one difficulty.
/// </summary>
[Serializable]
public class SkillOrderDefinition
{
	public AI.SkillType SkillType;
	public AI.Difficulty Difficulty;
	public int Order;
}
