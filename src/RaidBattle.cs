/*
 * Battle state for a raid against an online opponent. The constructor picks a random board layout
 * and background, derives AI difficulty from the player's current league, and turns the opponent's
 * server monsters into a single opponent wave. StartBattle asks the server to begin the attack and
 * records start and end times; FinishBattle submits both teams, refreshes the alliance, maps the
 * server's verdict onto the victory type and reports tracking and results.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using MelriLor.Core;

public class RaidBattle : IBattleState
{	
	private List<Definitions.MonsterDefinition> m_playerMonsters;
	private AI.Difficulty m_difficulty;
	private MM.Online.RaidOpponent m_opponent;
	private DateTime m_battleStarted;

	private List<BattleWave> m_waves = new List<BattleWave>();
	private RaidBattleResult m_battleResult = new RaidBattleResult();

	public RaidBattle(MM.Online.RaidOpponent opponent, List<Definitions.MonsterDefinition> playerMonsters)
	{
		List<string>boardLayouts 	= AllianceDatabase.Instance.BoardLayouts;
		// Unity's integer Random.Range excludes the upper bound, so any index from 0 to Count-1
		// can be picked.
		BoardLayout 				= boardLayouts[UnityEngine.Random.Range(0, boardLayouts.Count)];

		List<string>backgroundIDs	= AllianceDatabase.Instance.BackgroundIDs;
		BackgroundId 				= backgroundIDs[UnityEngine.Random.Range(0, backgroundIDs.Count)];

		// League 1 maps to normal and each later league moves one enum step higher; e.g. league 3
		// gives normal + 2.
		m_difficulty = AI.Difficulty.normal + (Singleton<PlayerState>.Instance.Alliance.RaidEventContext.CurrentLeague - 1);
		m_opponent = opponent;
		m_playerMonsters = playerMonsters;

		List<Definitions.MonsterDefinition> definitions = new List<Definitions.MonsterDefinition>(opponent.Monsters.Count);
		for(int i = 0; i < opponent.Monsters.Count; ++i)
		{
			MM.Online.ServerMonster serverMonster = opponent.Monsters[i];
			Definitions.MonsterDefinition definition = MonsterFactory.CreateMonsterDefinition(serverMonster);
			// Server raid skills are synced onto the new definition before it is tagged as the
			// opponent's.
			serverMonster.SyncRaidSkills(definition);
			definition.Player = Player.Type.Opponent;
			definitions.Add(definition);
		}

		m_waves.Add(new BattleWave() { OpponentMonsters = definitions });
	}


	public string BoardLayout { get; private set; }
	public string BackgroundId { get; private set; }
	public AI.Difficulty Difficulty { get{ return m_difficulty; } }
	public List<Definitions.MonsterDefinition> PlayerMonsters { get { return m_playerMonsters; } }
	public Definitions.MonsterDefinition BossMonster { get { return null; } }
	public List<BattleWave> Waves { get { return m_waves; } }
	public BattleType BattleType { get{ return global::BattleType.Vault; } }
	public RaidBattleResult BattleResult { get { return m_battleResult; } }
    public string OpponentName { get { return m_opponent.Alias; } }
    public DateTime EndTime { get; private set; }
	public bool FinalWaveAttackFirst { get { return false; } }

    public IEnumerator FinishBattle(BattleContext context, BattleVictoryType victory)
    {
		List<Monster> vaultDefenderMonsters = context.CurrentWave.OpponentMonsters;

		// The last argument tells the server whether the battle ended by running out of time.
		MM.Online.SubmitRaidBattle request = MM.Online.Raid.SubmitRaidBattle(OnlineHelper.ToServerMonsterList(context.PlayerMonsters), OnlineHelper.ToServerMonsterList(context.CurrentWave.OpponentMonsters), victory == BattleVictoryType.OutOfTime);
		yield return request;

		if(!request.IsSuccessful)
        {
			// On a failed submit the battle is aborted, with no alliance refresh, tracking or
			// results.
			Singleton<BattleResults>.Instance.AbortBattle(request);
            yield break;
		}

		// We need to request an alliance update to refresh the list of opponents.
		var updateRequest = MM.Online.Requests.AllianceRequest.GetUserAlliance();
		yield return updateRequest;

        // The server's verdict replaces the victory passed in; any other state leaves the passed
        // value.
        switch (request.Result.WinResult)
		{
		    case MM.Online.Models.ServerRaidBattleResult.WinState.OutOfTime:
			    victory = BattleVictoryType.OutOfTime;
			    break;
		    case MM.Online.Models.ServerRaidBattleResult.WinState.Loss:
			    victory = BattleVictoryType.Lost;
			    break;
		    case MM.Online.Models.ServerRaidBattleResult.WinState.Won:
			    victory = BattleVictoryType.Won;
			    break;
		}

		// Whole seconds since StartBattle, measured on the computed server clock and truncated to
		// int.
		int timeElapsed = (int)MM.Online.Services.TimeService.ComputedCurrentServerTime.Subtract(m_battleStarted).TotalSeconds;
		Tracking.RaidBattleEnd(m_opponent.Id, victory, timeElapsed, context.PlayerMonsterDefinitions);
		Singleton<BattleResults>.Instance.PopulateResults(request, victory);
    }

	public IEnumerator StartBattle(BattleContext context)
	{
        MM.Online.AttackOpponent request = MM.Online.Raid.AttackOpponentStartBattle(m_opponent.Id);
		yield return request;

		if(request.IsSuccessful)
		{
			context.StartSuccessful = true;
			m_battleStarted = MM.Online.Services.TimeService.ComputedCurrentServerTime;
			EndTime = request.BattleEndTime;

			// Converts EndTime to Unix-epoch seconds for tracking.
			long unixTimestamp = (long)(EndTime - new DateTime(1970, 1, 1)).TotalSeconds;
			Tracking.RaidBattleStart(m_opponent.Id, unixTimestamp);
		}
		else
		{
			// m_battleStarted and EndTime stay unset when the start request fails.
			context.StartSuccessful = false;
		}
	}
}
