/*
 * Health missing from full: max health cut to an integer, minus current health. For example, max
 * 100.5 and current 40 give 60.
 */
using UnityEngine;

public class MonstertHealthLostStat : IStatResolver<float>
{
	public float GetValue(Monster monster)
	{
		return (int)monster.Health.MaxHealth - monster.Health.CurrentHealth;
	}
}
