/// <summary>
/// A rewarded-video placement of the game and the reward it gives.
/// </summary>
public class MMAdDefinition
{
	public enum RewardType
	{
		GachaGift,
		MercRefresh
	}

	public static readonly MMAdDefinition GachaIVIAd = new MMAdDefinition("gacha_ivi", RewardType.GachaGift);
	public static readonly MMAdDefinition MercRefreshAd = new MMAdDefinition("merc_refresh", RewardType.MercRefresh);

	public readonly string placementId;
	public readonly RewardType rewardType;

	private MMAdDefinition(string placement, RewardType reward)
	{
		placementId = placement;
		rewardType = reward;
	}
}
