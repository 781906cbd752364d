/// <summary>
/// The onboarding funnel's analytics steps. Analytics keeps nothing in this build, so each step is dropped.
/// </summary>
public static class Funnel
{
	public static void Init()
	{
	}

	public static void Track(string key)
	{
	}

	public static void TrackNodeLoading()
	{
	}

	public static void TrackNodeBattle()
	{
	}

	public static void TrackNodeCaptured()
	{
	}

	public static void TrackNodePostgame()
	{
	}

	public static void IncrementSkillHintsUsed()
	{
	}
}
