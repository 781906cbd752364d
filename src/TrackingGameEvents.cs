/*
 * Gives the Tracking facade its battle, monster and purchase event calls and the player state
 * service. Each event method has an empty body, so a call keeps nothing, while the service is
 * fetched on first use and then reused from the instance field.
 */
using System.Collections.Generic;
using Definitions;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

/// <summary>
/// The facade's events about battles, monsters and purchases (dropped, as every analytics event here), and
/// the player's state service that TrackingStorage keeps its totals in.
/// </summary>
public partial class Tracking
{
	PrivateUserStateService m_privateUserState;

	public PrivateUserStateService PrivateUserState
	{
		get
		{
			// The lookup runs on the first read and is cached; if the service manager returns
			// null, the field stays null and every later read asks again.
			if (m_privateUserState == null)
			{
				m_privateUserState = CoreObjectManager.ServiceManager.GetService<PrivateUserStateService>();
			}
			return m_privateUserState;
		}
	}

	/// <summary>
	/// Each event method here is static and returns at once, so any arguments, null included, are
	/// accepted and nothing is recorded.
	/// </summary>
	public static void Earned(RewardsManifest.CurrencyType currency, int amount, TrackingCurrencyGainedSource source, string detail = null)
	{
	}

	public static void LevelStart(MapNode node, bool replay)
	{
	}

	public static void LevelEnd(MapNode node, BattleVictoryType victory, int stars, int secondsElapsed, List<MonsterDefinition> monsters)
	{
	}

	public static void RaidBattleStart(long opponentId, long unixTimestamp)
	{
	}

	public static void RaidBattleEnd(long opponentId, BattleVictoryType victory, int secondsElapsed, List<MonsterDefinition> monsters)
	{
	}

	public static void Evo(MonsterDefinition monster, bool skipped, int secondsLeft = 0)
	{
	}

	public static void GachaMonster(MonsterDefinition monster, int shards, bool paid)
	{
	}

	public static void TrackPurchaseAnalytics(MelriLor.Store.Transaction transaction, MMStoreProduct product)
	{
	}
}
