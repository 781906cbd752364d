/*
 * One wave's opponents; copying the struct copies the list reference, not its contents.
 */
using System.Collections.Generic;
using Definitions;

public struct BattleWave
{
	public List<MonsterDefinition> OpponentMonsters;
}
