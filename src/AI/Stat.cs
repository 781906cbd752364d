/*
 * Three stats; Damage has value zero, so it is the default.
 */
namespace AI
{
	public enum Stat
	{
		Damage,
		CriticalChance,
		Armour
	}
}
