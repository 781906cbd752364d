/*
 * Keeps the outcome of one battle in a singleton so that other code can read it after the fight.
 * StartBattle runs first. It clears the per-battle flags, copies the player's monster list,
 * snapshots the monsters' levels and the master level, and records the map node or raid the battle
 * came from. During a Dig battle, SubmitWaveResults reports each wave and heals player monsters
 * from the server's reply. At the end, PopulateResults or AbortBattle fill in the outcome from the
 * submission request.
 */
using MM;
using MM.Online;
using MM.Online.Models;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleResults : MelriLor.Core.Singleton<BattleResults> {

	public struct MonsterExperience
	{
		public Definitions.MonsterDefinition	Monster;
		public long								LevelsGained;
		public long								ExperienceGained;

		public string ToString()
		{
			return $"[MonsterExperience, lvlGained: {LevelsGained}, expGained: {ExperienceGained}, Monster:{Monster.ToString()}]";
		}
	}

	//-------------------------------------------------------------------------
	// Properties
	//-------------------------------------------------------------------------
	public bool				Victory				{ get { return VictoryType == BattleVictoryType.Won; } }
	public BattleVictoryType			VictoryType         { get; set; }

	public bool				Aborted				{ get; private set; }

	public bool				IsProcessed			= false;

	//map info
	public MapNode			Node				{ get; set; }
	public int				PreviousStars		{ get; private set; }
	public int				Stars				{ get; private set; }

	//before battle
	public List<Definitions.MonsterDefinition>	PlayerMonsters						{ get; set; }
	public List<MonsterLevelInfo>				PlayerMonsterLevelInfoBeforeBattle	{ get; set; }

	//attemped capture
	public Definitions.MonsterDefinition	CaptureMonster			{ get; set; }
	public Definitions.ArtefactDefinition	CaptureArtefact			{ get; set; }
	public Definitions.MonsterDefinition	CapturedMonster			{ get; set; }
	public Artefact							CapturedArtefact		{ get; set; }

	//experience
	public long										MasterExperience		{ get; set; }
	public List<MonsterExperience>					MonstersExperience		{ get; set; }

	//rewards
	public List<Definitions.RewardDefinition>		Rewards					{ get; set; }

	public ServerRaidBattleResult					RaidResult				{ get; set;	}
	public AllianceRaidAttackReport					RaidReport				{ get; set;	}
	public RaidBattle								RaidState				{ get; set;	}

	public long PlayerLevelbeforeBattle { get; private set; }
	/// <summary>
	/// Read live from the service captured in StartBattle, so comparing it with
	/// PlayerLevelbeforeBattle shows the master levels gained. It depends on StartBattle having
	/// found that service.
	/// </summary>
	public long PlayerLevelAfterBattle  { get { return m_playerService.Player.MasterLevel; }  }

	//-------------------------------------------------------------------------
	// Methods
	//-------------------------------------------------------------------------
	private MM.Online.PlayerService m_playerService;

	public void StartBattle(IBattleState state)
	{
		//clear before starting battle
		IsProcessed = false;
		Aborted = false;
		RaidReport = null;

		//set the player monsters
		List<Definitions.MonsterDefinition> playerMonsters =  state.PlayerMonsters;

		// A new list is built so that later changes to the state's own list do not alter this
		// record.
		PlayerMonsters = new List<Definitions.MonsterDefinition>( playerMonsters );
		PlayerMonsterLevelInfoBeforeBattle = new List<MonsterLevelInfo>( playerMonsters.Count );

		// Level info is built before the fight in the same order as PlayerMonsters, so index i in
		// both lists describes the same monster.
		for( int i = 0; i < playerMonsters.Count; i++ )
		{
			Definitions.MonsterDefinition monster	= playerMonsters[i];
			MonsterLevelInfo levelInfo				= new MonsterLevelInfo().BuildFrom( monster );
			PlayerMonsterLevelInfoBeforeBattle.Add( levelInfo );
		}

		if( MelriLor.FenbeLio.CoreObjectManager.ServiceManager != null )
		{
			m_playerService = MM.Online.Services.PlayerService;

			if( m_playerService != null && m_playerService.Player != null )
			{
				PlayerLevelbeforeBattle	= m_playerService.Player.MasterLevel;
			}
		}

		if( state is MapNode )
		{
			Node = state as MapNode;
			// Stars held before this battle, kept so they can be compared with Stars as set by
			// PopulateResults.
			PreviousStars = Node.Stars;
		}

		if( state is RaidBattle)
		{
			RaidState = state as RaidBattle;
		}

		//reset capture definition
		CaptureMonster = null;

		//clear experience
		if( MonstersExperience != null)
		{
			MonstersExperience.Clear();
			MonstersExperience = null;
		}
	}


	public IEnumerator SubmitWaveResults( BattleContext context, bool victory, bool lastWave )
	{
		// Only Dig battles with an online service report their waves. Every other case ends at
		// once without sending a request.
		if( OnlineServiceManager.Instance == null || context.BattleType != BattleType.Dig )
		{
			yield break;
		}

		BattleWaveSubmission request = MM.Online.Battle.BattleWaveComplete( OnlineHelper.ToServerMonsterList( context.PlayerMonsters ), victory, lastWave );
		yield return request;

		if( lastWave )
		{
			yield break;
		}

		// If server data is good, update the player monster
		if( request.UpdatedWaveMonsters != null && request.IsSuccessful && request.UpdatedWaveMonsters.Count > 0 )
		{
			for( int i = 0; i < request.UpdatedWaveMonsters.Count; ++i )
			{
				// Local monsters are matched by definition identifier. A server entry with no
				// matching local monster is ignored.
				Monster playerMonster = context.PlayerMonsters.Find(m => m.Definition.Identifier == request.UpdatedWaveMonsters[i].Identifier);
				if( playerMonster != null )
				{
					// Health only moves up toward the server's value, never down. Server health 80
					// against a current 50 heals 30, while 40 against 50 clamps to 0 and skips the
					// heal.
					int healAmount = Mathf.Max(0, request.UpdatedWaveMonsters[i].Health - playerMonster.Health.CurrentHealth);
					if( healAmount > 0 )
					{
						playerMonster.Health.Heal( healAmount );
						MM.Log.DebugYellow($"Heal monster:{playerMonster.Definition.Type.Type}, heal amount:{healAmount}, prev health:{playerMonster.Health.CurrentHealth}, server health:{request.UpdatedWaveMonsters[i].Health}");
					}
				}			
			}

			// Only the first mercenary or friend helper found is healed, and only while it is
			// alive. It gets a fifth of its maximum health truncated to an int: a maximum of 157
			// gives 31.4, so 31.
			Monster helperMercMonster = context.PlayerMonsters.Find(m => m.Definition.HelperType == Definitions.HelperType.Mercenary || m.Definition.HelperType == Definitions.HelperType.Friend);
			if( helperMercMonster != null && helperMercMonster.Health.Alive )
			{
				int healAmount = (int)Mathf.Max(0, (int)helperMercMonster.Health.MaxHealth * 0.2f);
				helperMercMonster.Health.Heal( healAmount );
			}
		}
	}

	//-------------------------------------------------------------------------
	// Event Handlers
	//-------------------------------------------------------------------------
	public void AbortBattle( BattleEndSubmission request )
	{
		// The request is not read; only the flag changes.
		Aborted = true;
	}

	public void AbortBattle( SubmitRaidBattle request )
	{
		Aborted = true;
	}

	public void PopulateResults( BattleEndSubmission request, BattleVictoryType victoryType )
	{
		VictoryType = victoryType;

		// The victory type is stored even when the request is null or failed. The experience,
		// capture, reward and star values are overwritten only on success, so a failed request
		// leaves them as they were.
		if( request != null && request.IsSuccessful)
		{
			MasterExperience		= request.MasterExperience;
			MonstersExperience		= request.MonstersExperience;
			CaptureMonster			= request.CaptureMonster;
			CaptureArtefact			= request.CaptureArtefact;
			Rewards					= request.Rewards;
			Stars					= (int)request.Stars;
		}
	}

	public void PopulateResults( SubmitRaidBattle request, BattleVictoryType victoryType )
	{
		VictoryType = victoryType;

		if( request != null && request.IsSuccessful)
		{
			RaidResult				= request.Result;
		}

	}
}
