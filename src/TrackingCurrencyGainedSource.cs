/// <summary>
/// Sources of gained currency; None is zero, so it is the default.
/// </summary>
public enum TrackingCurrencyGainedSource
{
	None,
	FinishedNode,
	CleanupReward,
	WeeklyEvent,
	DailyEvent,
	SurplusGacha,
	InboxMessage,
	StorePurchase,
	IVI
}
