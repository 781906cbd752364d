/// <summary>
/// Currency exchange reasons, grouped as monster services, captures, cleanup, gacha, alliance,
/// event offers and black-market goods. Values count up from zero in declaration order, so
/// inserting a member renumbers every later one.
/// </summary>
public enum TrackingCurrencyExchange
{
	MonsterRevive,
	MonsterXPBoost,
	MonsterHealing,
	MonsterStartTraining,
	MonsterSkipTraining,
	CaptureMonster,
	CaptureArtefact,
	RefreshMerc,
	BoostTeam,
	CleanUpStart,
	CleanUpSkip,
	GachaMonster,
	GachaArtefacts,
	GachaSurplus,
	AllianceCreate,
	AllianceShield,
	AllianceLeveling,
	WeeklyEventOffer,
	DailyEventOffer,
	BlackMarketPremiumCurrency,
	BlackMarketSoftCurrency,
	BlackMarketAllianceCurrency,
	BlackMarketAllianceMaterial,
	BlackMarketFactionKeys,
	BlackMarketHealthPotion,
	BlackMarketXPPotion,
	BlackMarketBoostPotion,
	BlackMarketMonsterShards,
	BlackMarketRandomMonsterShards,
	BlackMarketArtefact,
	BlackMarketRefresh
}
