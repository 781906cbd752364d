/*
 * The health methods build on each other. HealingTimeRemaining adds the dead wait from
 * DeadTimeRemaining to the time the health missing per CurrentServerHealth takes at the recharge
 * rate, and all of them read the server clock.
 */
using System;
using System.Collections.Generic;
using Definitions;
using MM.Online;

/// <summary>
/// Puts monsters into the forms the server takes, and works out a monster's health from its last sync with the
/// server: a dead monster waits its subtype's recharge delay, then health comes back at the subtype's rate.
/// </summary>
public static class OnlineHelper
{
	public static List<ServerMonster> ToServerMonsterList(List<MonsterDefinition> monsters)
	{
		return monsters.ConvertAll(m => m.ToServerMonster());
	}

	public static List<ServerMonster> ToServerMonsterList(List<Monster> monsters)
	{
		return monsters.ConvertAll(m =>
		{
			ServerMonster monster = m.Definition.ToServerMonster();
			// The live battle health replaces the health stored on the definition.
			monster.Health = m.Health.CurrentHealth;
			return monster;
		});
	}

	public static List<long> ToMonsterIdList(this List<ServerMonster> monsters)
	{
		return monsters.ConvertAll(m => m.Id);
	}

	public static List<Dictionary<string, object>> ToIdHealthPair(List<ServerMonster> monsters)
	{
		return monsters.ConvertAll(m => new Dictionary<string, object>() { { "id", m.Id }, { "h", m.Health } });
	}

	public static TimeSpan DeadTimeRemaining(MonsterDefinition monster)
	{
		if (monster.Health > 0)
		{
			return TimeSpan.Zero;
		}

		// Example: a monster synced 240 s ago with a 600 s delay has 360 s left; past the delay
		// the result clamps to zero.
		TimeSpan remaining = monster.HealthLastSyncTime.AddSeconds(monster.Subtype.HealthRechargeDelay) - Services.TimeService.ComputedCurrentServerTime;
		return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
	}

	public static int CurrentServerHealth(MonsterDefinition monster)
	{
		int health = monster.Health;
		if (health >= monster.MaxHealth)
		{
			return monster.MaxHealth;
		}

		// A living monster heals from its last sync, a dead one only from the end of its delay.
		DateTime healingFrom = health > 0 ? monster.HealthLastSyncTime : monster.HealthLastSyncTime.AddSeconds(monster.Subtype.HealthRechargeDelay);
		double seconds = (Services.TimeService.ComputedCurrentServerTime - healingFrom).TotalSeconds;
		if (seconds <= 0.0)
		{
			return health;
		}

		// Example: at 50 of 100 and 0.5 per second, 60 s later gives 80; the result is capped at
		// the max and truncated.
		return (int)Math.Min(monster.MaxHealth, health + seconds * monster.Subtype.HealthRechargePerSecond);
	}

	public static TimeSpan HealingTimeRemaining(MonsterDefinition monster)
	{
		int missing = monster.MaxHealth - CurrentServerHealth(monster);
		if (missing <= 0 || monster.Subtype.HealthRechargePerSecond <= 0f)
		{
			return TimeSpan.Zero;
		}

		// Ceiling rounds partial seconds up; while the delay runs, health reads 0, so the whole
		// max is added after the wait.
		return DeadTimeRemaining(monster) + TimeSpan.FromSeconds(Math.Ceiling(missing / monster.Subtype.HealthRechargePerSecond));
	}
}
