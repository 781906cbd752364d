/// <summary>
/// Skill behaviour categories; buffs and stat buffs are each split into negative, neutral and
/// positive.
/// </summary>
public enum SkillBehaviourCategory
{
	None,
	Action,
	Triggered,
	BuffNegative,
	BuffNeutral,
	BuffPositive,
	BuffStatNegative,
	BuffStatNeutral,
	BuffStatPositive
}
