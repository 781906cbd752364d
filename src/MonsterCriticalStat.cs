/*
 * Resolves a monster's calculated critical chance for affectors that scale by it.
 */
using UnityEngine;

public class MonsterCriticalStat : IStatResolver<float> 
{
	public float GetValue(Monster monster)
	{
		return monster.Stats.CalculatedCriticalChance;
	}
}
