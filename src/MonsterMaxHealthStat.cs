/*
 * Returns max health cut to a whole number and widened back to float. For example, 120.7 becomes
 * 120.
 */
using UnityEngine;

public class MonsterMaxHealthStat : IStatResolver<float>
{
	public float GetValue(Monster monster)
	{
		return (int)monster.Health.MaxHealth;
	}
}
