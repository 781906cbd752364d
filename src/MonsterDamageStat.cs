/*
 * Resolves a monster's calculated damage for affectors that scale by it.
 */
using UnityEngine;

public class MonsterDamageStat : IStatResolver<float>
{
	public float GetValue(Monster monster)
	{
		return monster.Stats.CalculatedDamage;
	}
}
