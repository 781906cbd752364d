using MelriLor.FenbeLio;

/// <summary>
/// Resource loader for the achievements database.
/// </summary>
public class AchievementsResource : Resource<AchievementsDatabase>
{
	// everything is in the base class
}
