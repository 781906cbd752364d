/*
 * Resolver that ignores the monster and returns 0, so any affector using it contributes 0.
 */
using UnityEngine;
using Skills;

public class MonsterStubStat : IStatResolver<float>
{
	public float GetValue(Monster monster)
	{
		return 0.0f;
	}
}
