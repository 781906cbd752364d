using System.Collections.Generic;
using Definitions;

/// <summary>
/// New-user-flow gates, read from the player's map progress. Map nodes are numbered from 1; the Nth battle
/// is the one at node N, so "SecondBattle" holds once node 1 is finished and until node 2 is. Each feature
/// opens after the node whose battle teaches it, or just before it.
/// </summary>
public static class NUF
{
	/// <summary>
	/// The monster the first-evolution tutorial trains.
	/// </summary>
	const string c_firstEvolutionMonster = "DJINN_DAMAGE_FIRE_WARRIOR";

	public static bool NodeCompleted(int number)
	{
		return NodeReached(number, true);
	}

	public static bool NodeStarted(int number)
	{
		return NodeReached(number, false);
	}

	public static bool FirstBattle() { return !NodeCompleted(1); }
	public static bool SecondBattle() { return Battle(2); }
	public static bool ThirdBattle() { return Battle(3); }
	public static bool FourthBattle() { return Battle(4); }
	public static bool FifthBattle() { return Battle(5); }
	public static bool SixthBattle() { return Battle(6); }
	public static bool SeventhBattle() { return Battle(7); }
	public static bool TenthBattle() { return Battle(10); }

	public static bool ImmortalEnabled() { return FirstBattle(); }
	public static bool TurnCounterEnabled() { return NodeCompleted(1); }
	public static bool SkillChargeEnabled() { return NodeCompleted(2); }
	public static bool ElementChartEnabled() { return NodeCompleted(2); }
	public static bool HoldEnabled() { return NodeCompleted(2); }
	public static bool EasyModeBoard() { return !NodeCompleted(3); }
	public static bool CriticalEnabled() { return NodeCompleted(3); }
	public static bool SkillHintsEnabled() { return NodeCompleted(3); }
	public static bool RetreatEnabled() { return NodeCompleted(3); }
	public static bool CleanupEnabled() { return NodeCompleted(3); }
	public static bool SkipPostGameAnimEnabled() { return NodeCompleted(3); }
	public static bool PagingEnabled() { return NodeCompleted(3); }
	public static bool HelperEnabled() { return NodeCompleted(4); }
	public static bool PlayerNameEntered() { return NodeCompleted(5); }
	public static bool MercRefreshEnabled() { return NodeCompleted(5); }
	public static bool PortalEnabled() { return NodeCompleted(5); }
	public static bool PortalShortcutEnabled() { return NodeCompleted(5); }
	public static bool ShowFreeGatcha() { return SixthBattle(); }
	public static bool IAPEnabled() { return NodeCompleted(6); }
	public static bool SurplusGachaEnabled() { return NodeCompleted(7); }
	public static bool BoostEnabled() { return NodeCompleted(9); }
	public static bool AllianceEnabled() { return NodeCompleted(10); }
	public static bool ShowAllianceCurrency() { return AllianceEnabled(); }

	/// <summary>
	/// The tutorial monster is owned and has not started training.
	/// </summary>
	public static bool FirstEvolutionReady()
	{
		MonsterDefinition monster = FirstEvolutionMonster();
		return monster != null && MonsterEvolution.GetEvolutionState(monster) == MonsterEvolution.State.NotTraining;
	}

	public static bool SamHaimIsTraining()
	{
		MonsterDefinition monster = FirstEvolutionMonster();
		return monster != null && MonsterEvolution.GetEvolutionState(monster) == MonsterEvolution.State.Training;
	}

	static bool Battle(int number)
	{
		return NodeCompleted(number - 1) && !NodeCompleted(number);
	}

	/// <summary>
	/// A node of the current city answers for itself; a node of another city was passed when its number
	/// comes before the city's first node. A harder difficulty opens once the normal one is won, so every
	/// gate has been passed there.
	/// </summary>
	static bool NodeReached(int number, bool finished)
	{
		if (PlayerState.Instance.Map.HighestDifficulty != MM.Online.Models.MapDifficulty.Normal)
		{
			return true;
		}
		List<MapNode> nodes = PlayerState.Instance.Map.City.Nodes;
		for (int i = 0; i < nodes.Count; i++)
		{
			if (nodes[i].Number == number)
			{
				return finished ? nodes[i].Finished : nodes[i].Started;
			}
		}
		return nodes.Count > 0 && number < nodes[0].Number;
	}

	static MonsterDefinition FirstEvolutionMonster()
	{
		foreach (MonsterDefinition monster in PlayerState.Instance.Monsters)
		{
			if (monster.MonsterIdentifier == c_firstEvolutionMonster)
			{
				return monster;
			}
		}
		return null;
	}
}
