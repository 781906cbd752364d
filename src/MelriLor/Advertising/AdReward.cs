namespace MelriLor.Advertising
{
	/// <summary>
	/// Whether a shown video has earned its reward yet.
	/// </summary>
	public enum AdReward
	{
		None,
		Rewarded
	}
}
