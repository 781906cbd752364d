/// <summary>
/// Three achievement kinds; capture is zero and therefore the default.
/// </summary>
public enum AchievementType
{
	capture,
	progress,
	action
}
