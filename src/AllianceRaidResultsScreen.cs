using Definitions;
using MM.Online;
using MelriLor.Core;
using System.Collections.Generic;
using UnityEngine;
using MM.Online.Models;

public class AllianceRaidResultsScreen : WindowScene
{
	public ServerRaidBattleResult Results { get; private set; }
	public List<MonsterDefinition> PlayerMonsters { get; private set; }
	public AllianceRaidAttackReport RaidAttackReport { get; private set; }
	public RaidBattle RaidBattleState { get; private set; }

	[SerializeField]
	private ElementalColouring m_elementalColouring;
	[SerializeField]
	private GameObjectResourceLoader m_bannerHolder;

	private RaidBattleResult m_results;
    
    private void Awake()
    {
        // The banner colour is set only after the banner resource is retained.
        m_bannerHolder.OnRetained += PopulateScreen;

		m_bannerHolder.Resource = GameManifest.Instance.GenericGraphicsManifest.HubFactionBanner;
	}

	private void PopulateScreen(GameObject banner)
    {
		PlayerState player = Singleton<PlayerState>.Instance;
		// Without an alliance, neither the banner nor the screen colouring is changed.
		if (player.Alliance.Alliance != null)
		{
			Alliance alliance = player.Alliance.Alliance;

			Element.Type element = AllianceHUBScreen.FactionMappings[(int)alliance.FactionType];
			banner.GetComponentInChildren<ElementalColouring>().CurrentElement = element;

			m_elementalColouring.CurrentElement = element;
        }
    }

	private void OnEnable()
	{
		// Tells the boot loader the scene has loaded before any results are read.
		SceneSingleton<BootLoader>.Instance.Loaded();


		BattleResults results = Singleton<BattleResults>.Instance;
		// An end-of-raid report takes priority over a single battle result. Results and
		// RaidBattleState then stay unset, and PlayerMonsters is an empty list.
		if (results.RaidReport != null)
		{
			RaidAttackReport = results.RaidReport;

			m_animator.SetTrigger("RaidEnded");

			PlayerMonsters = new List<MonsterDefinition>();
			
			return;
		}

		Results = results.RaidResult;

		//Get the data passed across for the scene to populate
		PlayerMonsters = results.PlayerMonsters;

		RaidBattleState = results.RaidState;

		ShowBattleResults(results.VictoryType);
	}

	public void ShowBattleResults(BattleVictoryType type)
	{
		// Any other victory type sets no trigger.
		switch (type)
		{
			case BattleVictoryType.Won:
				m_animator.SetTrigger("Victory");
				break;
			case BattleVictoryType.Lost:
				m_animator.SetTrigger("Defeated");
				break;
			case BattleVictoryType.Retreated:
				m_animator.SetTrigger("LeftTheRaid");
				break;
			case BattleVictoryType.OutOfTime:
				m_animator.SetTrigger("OutOfTime");
                break;
		}
	}

    /// <summary>
    /// Called when the user presses the "next" or "exit" button at the end of the raid results
    /// This takes them to opponent select if it is their turn to attack, otherwise it exits the raid
    /// </summary>
    public void OnNextClicked()
    {
		// Only the pick-opponent phase continues the raid; any other phase exits.
		bool isYourTurnToAttack = Singleton<PlayerState>.Instance.Alliance.RaidUserAttackContext.Phase == RaidBattlePhase.PickOpponent;

		if (isYourTurnToAttack)
		{
			//Go to the opponent select step if it is your turn to attack
			WindowFlow.Trigger("AllianceOpponentSelect");
		}
		else
		{
			//Exit this raid and go back to the alliance hub screen
			WindowFlow.Trigger("Exit");
		}

	}
}
