/*
 * Lists currency kinds; values run from zero in declaration order, making Premium the default
 * value.
 */
namespace Definitions
{
	public enum CurrencyType
	{
		Premium,
		Soft,
		Social,
		Alliance,
		AllianceMaterial,
		FactionKeysRed,
		FactionKeysBlue,
		FactionKeysGreen,
		FactionKeysDark,
		FactionKeysLight,
		PotionsHealth,
		PotionsXP,
		PotionsBoost,
		CleanupTokens,
		MapStar,
		EventTokensDaily,
		EventTokensWeekly,
		EventTokensAlliance,
	}
}
