/*
 * Fixed battle setup for debugging: the caller's board layout and player monsters with one wave of
 * opponents, plus a constant background, medium difficulty, no boss, a debug battle type, and
 * start and finish steps that do nothing.
 */
using System.Collections;
using System.Collections.Generic;

public class DebugBattle : IBattleState
{
	private string m_boardLayout = "layout1";
	private string m_BackgroundId = "CITY_01";
	private List<Definitions.MonsterDefinition> m_playerMonsters = new List<Definitions.MonsterDefinition>();
	private List<BattleWave> m_waves = new List<BattleWave>();

	public DebugBattle(string boardLayout, List<Definitions.MonsterDefinition> playerMonsters, List<Definitions.MonsterDefinition> opponentMonsters)
	{
		m_boardLayout = boardLayout;
		// The player definitions are added to this object's own list, not kept as the caller's
		// list.
		m_playerMonsters.AddRange(playerMonsters);
		// The opponent list is copied into a new list, so later changes to the caller's list do
		// not alter the wave.
		m_waves.Add(new BattleWave() { OpponentMonsters = new List<Definitions.MonsterDefinition>(opponentMonsters) });
	}

	public List<BattleWave> Waves
	{
		get
		{
			return m_waves;
		}
	}

	public List<Definitions.MonsterDefinition> PlayerMonsters
	{
		get
		{
			return m_playerMonsters;
		}
	}

	public Definitions.MonsterDefinition BossMonster
	{
		get
		{
			return null;
		}
	}

	public string BoardLayout
	{
		get
		{
			return m_boardLayout;
		}
	}

	public string BackgroundId
	{
		get
		{
			return m_BackgroundId;
		}
	}

	public AI.Difficulty Difficulty
	{
		get
		{
			return AI.Difficulty.medium;
		}
	}

	public bool FinalWaveAttackFirst
	{
		get
		{
			return false;
		}
	}

	public BattleType BattleType
	{
		get
		{
            return global::BattleType.Debug;
		}
	}

	public IEnumerator StartBattle(BattleContext context)
	{
		yield break;
	}

	public IEnumerator FinishBattle(BattleContext context, BattleVictoryType victory)
	{
		yield break;
	}
}
