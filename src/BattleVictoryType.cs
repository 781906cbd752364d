/// <summary>
/// Battle outcomes; Defeat aliases Lost, so both share value one.
/// </summary>
public enum BattleVictoryType
{
	Retreated,
	Lost,
	Won,
	OutOfTime,
	Defeat = Lost
}
