/*
 * Describes a battle's setup: waves, player team, boss, board layout, background, difficulty and
 * type. StartBattle and FinishBattle return coroutine enumerators that take a shared
 * BattleContext, and FinishBattle also receives the victory type.
 */
using System.Collections;
using System.Collections.Generic;
using AI;
using Definitions;

public interface IBattleState
{
	List<BattleWave> Waves { get; }

	List<MonsterDefinition> PlayerMonsters { get; }

	MonsterDefinition BossMonster { get; }

	string BoardLayout { get; }

	string BackgroundId { get; }

	Difficulty Difficulty { get; }

	bool FinalWaveAttackFirst { get; }

	BattleType BattleType { get; }

	IEnumerator StartBattle(BattleContext context);

	IEnumerator FinishBattle(BattleContext context, BattleVictoryType victory);
}
