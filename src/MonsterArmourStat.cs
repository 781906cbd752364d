/*
 * Resolves a monster's calculated armour for affectors that scale by it.
 */
using UnityEngine;

public class MonsterArmourStat : IStatResolver<float>
{
	public float GetValue(Monster monster)
	{
		return monster.Stats.CalculatedArmour;
	}
}
