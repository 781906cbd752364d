/*
 * Pairs a monster description with a count of that monster.
 */
using Definitions;

public class GachaMonster
{
	public MonsterDescription Monster;
	public long Count;
}
