/*
 * Resolves a monster's current health for affectors that scale by it.
 */
using UnityEngine;

public class MonsterCurrentHealthStat : IStatResolver<float>
{
	public float GetValue(Monster monster)
	{
		return monster.Health.CurrentHealth;
	}
}
