using MM.Online;
using MelriLor;

public class RaidBattleResult
{
	public RaidBattleResult()
	{
	}

	/// <summary>
	/// Did the user win the battle
	/// </summary>
	public bool Victory { get { return VictoryType == BattleVictoryType.Won; } }

	public BattleVictoryType VictoryType { get; set; }
}
