/*
 * Stat resolver that ignores the monster and returns 1, so an affector's value equals its
 * multiplier.
 */
using UnityEngine;

public class FixedValue : IStatResolver<float>
{
	public float GetValue(Monster monster)
	{
		return 1;
	}
}
