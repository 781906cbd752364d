using System.Collections.Generic;
using Definitions;
using UnityEngine;

/// <summary>
/// Decides after boot whether to start the first battle or move on to the regular flow.
/// </summary>
[CreateAssetMenu(menuName = "States/Boot Decision")]
public class BootDecisionStateBehaviour : StateBehaviour, IEnterable
{
	public string FirstTime;
	public string OtherTime;

	public System.Collections.IEnumerator Enter()
	{
		// Does nothing until the boot loader has finished.
		if (!SceneSingleton<BootLoader>.Instance.IsLoaded) yield break;
		
		// Check if this is the first time the player has played the game
		if (NUF.FirstBattle())
		{
			// NUF: Fire a fake battle
			var firstNode = PlayerState.Instance.Map.City.Nodes[0];
			// The monster list is copied before setup, because SetupBattle may change the battle's
			// own monster list.
			var playerMonsters = new List<MonsterDefinition>(PlayerState.Instance.Monsters);

			var battleEvent = BattleContext.Instance;

            PlayerState.Instance.Map.NodeStarted(firstNode);

			battleEvent.SetupBattle(firstNode);
			battleEvent.PlayerMonsterDefinitions.Clear();
			battleEvent.PlayerMonsterDefinitions.AddRange(playerMonsters);
			battleEvent.StartBattle();
		}
		else
		{
			// Move on to the regular state
			WindowFlow.Instance.Trigger(OtherTime);
		}
	}

	public override System.Collections.IEnumerator Exit()
	{
		yield return base.Exit();
	}
}
