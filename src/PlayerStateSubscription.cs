/*
 * Tracks the VIP subscription from "subscription" messages: each message overwrites only the
 * fields it carries and then raises StateRefreshed. Whether the subscription runs, the days left
 * and the delivery state are all derived from Expires against the computed server time, so they
 * change as time passes without a new message. Initialise resets the fields and registers the
 * handler, so it must run before any message can arrive.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.FenbeLio;

/// <summary>
/// The VIP subscription: whether it runs, its daily deliveries and the offer's settings, from the
/// "subscription" message.
/// </summary>
public class PlayerStateSubscription
{
	public enum State
	{
		Buy,
		/// <summary>
		/// Purchase is an alias with the same value as Buy, so the two compare equal.
		/// </summary>
		Purchase = Buy,
		Renew,
		Waiting,
		ReadyToCollect
	}

	public class SubscriptionConfig
	{
		public bool Enabled;
		public int MapIndexAvailable;
		public int DailyMonsterSummons;
		public int DailyAllianceCurrency;
		public float BlackMarketTriggerChance;
	}

	public Action StateRefreshed = () => {};

	public SubscriptionConfig Config { get; private set; }
	public DateTime Expires { get; private set; }
	public DateTime NextDelivery { get; private set; }
	public int DaysPendingReward { get; private set; }
	public bool PreviouslySubscribed { get; private set; }

	public bool SubscriptionActive
	{
		get { return Expires > MM.Online.Services.TimeService.ComputedCurrentServerTime; }
	}

	/// <summary>
	/// Whole days until the subscription ends, or -1 when none is running.
	/// </summary>
	public int DaysLeft
	{
		// The cast truncates toward zero: 2 days 23 hours left gives 2, and under a day left gives
		// 0 while still active.
		get { return SubscriptionActive ? (int)(Expires - MM.Online.Services.TimeService.ComputedCurrentServerTime).TotalDays : -1; }
	}

	public State DeliveryState
	{
		get
		{
			if (!SubscriptionActive)
			{
				// Renew when an earlier subscription has lapsed ("had" nonzero), Buy when there
				// never was one.
				return PreviouslySubscribed ? State.Renew : State.Buy;
			}
			return DaysPendingReward > 0 ? State.ReadyToCollect : State.Waiting;
		}
	}

	public void Initialise(PlayerState state)
	{
		Reset();
		MessageDispatcher.Instance.AddMessageHandler("subscription", OnSubscriptionReceived);
	}

	public void Reset()
	{
		Config = new SubscriptionConfig();
		// Epoch 0 puts expiry in the past, so after a reset the subscription reads as inactive.
		Expires = Helpers.EpochTimeToUTCTime(0);
		NextDelivery = Helpers.EpochTimeToUTCTime(0);
		DaysPendingReward = 0;
		PreviouslySubscribed = false;
	}

	private void OnSubscriptionReceived(IDictionary<string, object> data)
	{
		long epoch;
		if (data.TryGetTypedValue("expires", out epoch))
			Expires = Helpers.EpochTimeToUTCTime(epoch);
		if (data.TryGetTypedValue("next_delivery", out epoch))
			NextDelivery = Helpers.EpochTimeToUTCTime(epoch);

		int value;
		if (data.TryGetTypedValue("pending", out value))
			DaysPendingReward = value;
		if (data.TryGetTypedValue("had", out value))
			PreviouslySubscribed = value != 0;

		IDictionary<string, object> config;
		if (data.TryGetTypedValue("config", out config))
		{
			// "enabled" arrives as an integer; any nonzero value turns the offer on.
			if (config.TryGetTypedValue("enabled", out value))
				Config.Enabled = value != 0;
			config.TryGetTypedValue("map_index", out Config.MapIndexAvailable);
			config.TryGetTypedValue("daily_summons", out Config.DailyMonsterSummons);
			config.TryGetTypedValue("daily_alliance_currency", out Config.DailyAllianceCurrency);
			config.TryGetTypedValue("black_market_chance", out Config.BlackMarketTriggerChance);
		}

		StateRefreshed();
	}
}
