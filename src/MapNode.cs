/*
 * Holds the runtime state of one map node and its battle setup as an IBattleState. Progress fields
 * come only from server node data, through UpdateFrom. Start opens the node's intro story or the
 * node window and informs the IMapProgression handler. StartBattle and FinishBattle wrap the
 * server's battle enter and end requests, and Finish shows the end story and informs the handler
 * again. Opponent waves and the boss are built from the node definition, and event maps scale
 * monsters by the player's master level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Definitions;
using MM;
using MM.Online;
using MM.Online.Models;
using MelriLor.Core;
using UnityEngine;

public class MapNode : IBattleState
{
	public MapNode(IMapProgression handler, MapNodeDefinition definition, int index, bool isEventMap)
	{
		m_definition = definition;
		Index = index;
		m_handler = handler;
		IsEventMap = isEventMap;
	}

	public MapNodeDefinition Definition
	{
		get { return m_definition; }
	}
	/// <summary>
	/// Position of this node in its city's flat node list, set by the creator.
	/// </summary>
	public int Index { get; private set; }
	public int Number { get { return m_definition.Number; } }

	public bool IsEventMap {get; private set;}
	

	public bool Unlocked { get; private set; }
	public int Stars { get; private set; }
	public int RewardsMask { get; private set; }
	public bool Started { get; private set; }
	public bool Finished { get; private set; }
	public bool CleanupStarted { get; private set; }
	/// <summary>
	/// Ready once cleanup has started but not finished and its time has passed on server time; an
	/// unset (default) CleanupTime counts as ready at once.
	/// </summary>
	public bool CleanupReady
	{
		get
		{
			if (CleanupStarted && !CleanupFinished)
			{
				if (CleanupTime == default(DateTime))
					return true;
				TimeService serverTime = MM.Online.Services.TimeService;
				return CleanupTime < serverTime.ComputedCurrentServerTime;
			}
			else
			{
				return false;
			}
		}
	}
	public bool CleanupFinished
	{
		get;
		private set;
	}
	/// <summary>
	/// Only a three-star node whose cleanup has not begun can start cleanup.
	/// </summary>
	public bool CanCleanup
	{
		get
		{
			return (Stars == 3 && !CleanupStarted);
		}
	}
	/// <summary>
	/// True while cleanup is running and server time is still before CleanupTime; once that time
	/// passes, CleanupReady takes over.
	/// </summary>
	public bool Cleaning
	{
		get
		{
			if (CleanupStarted && !CleanupFinished)
			{
				TimeService serverTime = MM.Online.Services.TimeService;
				return serverTime.ComputedCurrentServerTime < CleanupTime;
			}
			else
			{
				return false;
			}
		}
	}
	public DateTime CleanupTime { get; private set; }
	public bool Completed { get { return Stars == 3; } }
	/// <summary>
	/// Waves always ends with the boss wave, so this is true whenever the node has any wave before
	/// the boss. It rebuilds the whole wave list on each read.
	/// </summary>
	public bool FinalWaveAttackFirst
	{
		get
		{
			return Waves.Count > 1;
		}
	}

	public BattleType BattleType
	{
		get { return global::BattleType.Campaign; }
	}

	/// <summary>
	/// Builds fresh monster definitions on every read. Random nodes get RandomRounds waves of
	/// RandomNumberMonsters generated monsters each, and no such waves when that count is 0; for
	/// example, 2 rounds of 3 give two waves of 3 before the boss wave. Other nodes copy each
	/// defined wave's spawns. The last wave holds the boss first, then its minions.
	/// </summary>
	public List<BattleWave> Waves
	{
		get
		{
			List<BattleWave> waves = new List<BattleWave>();
			if(m_definition.RandomMonsters)
			{
				for (int i = 0; i < m_definition.RandomRounds; ++i)
				{
					if (m_definition.RandomNumberMonsters > 0)
					{
						List<MonsterDefinition> monsters = new List<MonsterDefinition> (m_definition.RandomNumberMonsters);
						for (int j = 0; j < m_definition.RandomNumberMonsters; ++j) 
						{
							MonsterDefinition randomMonster = MonsterFactory.CreateDefaultMonsterDefinition (m_definition.RandomMonstersTier, m_definition.RandomMonstersLevel, Player.Type.Opponent);
							monsters.Add (randomMonster);
						}
						waves.Add(new BattleWave(){OpponentMonsters = monsters});
					}
				}

			}
			else
			{
				for (int i = 0; i < m_definition.BattleWaves.Count; ++i)
				{
					MonsterWaveDefinition wave = m_definition.BattleWaves[i];
					List<MonsterDefinition> monsters = new List<MonsterDefinition>(wave.Monsters.Count);

					for (int j = 0; j < wave.Monsters.Count; ++j)
					{
						MonsterSpawnDefinition monsterSpawn = wave.Monsters[j];
						MonsterDefinition def = CreateOpponentMonsterDefinition(monsterSpawn);
						monsters.Add(def);
					}

					waves.Add(new BattleWave() { OpponentMonsters = monsters });
				}
			}

			MonsterDefinition boss = CreateOpponentMonsterDefinition(m_definition.Boss, true);
			List<MonsterDefinition> bossAndMinions = new List<MonsterDefinition>(m_definition.BossMinions.Count + 1);
			bossAndMinions.Add(boss);
			for (int i = 0; i < m_definition.BossMinions.Count; ++i)
			{
				bossAndMinions.Add(CreateOpponentMonsterDefinition(m_definition.BossMinions[i]));
			}

			waves.Add(new BattleWave() { OpponentMonsters = bossAndMinions });

			return waves;
		}
	}

	public List<MonsterDefinition> PlayerMonsters { get { return m_playerMonsters; } }

	/// <summary>
	/// Built once and then cached; returns null when the definition has no boss or the boss
	/// identifier is empty.
	/// </summary>
	public MonsterDefinition BossMonster
	{
		get
		{
			if (m_bossDefinition != null)
			{
				return m_bossDefinition;
			}
			else if (m_definition.Boss != null && !String.IsNullOrEmpty(m_definition.Boss.Identifier))
			{
				m_bossDefinition = CreateOpponentMonsterDefinition(m_definition.Boss, true);
				return m_bossDefinition;
			}
				
			return null;
		}
	}

	public bool CaptureMonster { get { return !String.IsNullOrEmpty(m_definition.CaptureMonsterIdentifier);} }

	public string BoardLayout { get { return m_definition.Layout; } }

	public string BackgroundId {get {return m_definition.BackgroundId;}}

	public AI.Difficulty Difficulty {get{return m_definition.Difficulty;}}

	/// <summary>
	/// Copies server progress. RewardsMask keeps one set bit per star not yet earned, clearing from
	/// the lowest bit: 0 stars give 7 (0b111), 1 star 6 (0b110), 2 stars 4 and 3 stars 0. Any other
	/// star count leaves the mask unchanged.
	/// </summary>
	public void UpdateFrom(MM.Online.Models.ServerPlayerMap.Node nodeData)
	{
		Unlocked = nodeData.Unlocked;
		Stars = nodeData.Stars;
		Started = nodeData.Started;
		Finished = nodeData.Finished;

		CleanupStarted = nodeData.CleanupStarted;
		CleanupFinished = nodeData.CleanupFinished;

		if (Stars == 0)
		{
			RewardsMask = 7;
		}
		else if (Stars == 1)
		{
			RewardsMask = 6;
		}
		else if (Stars == 2)
		{
			RewardsMask = 4;
		}
		else if (Stars == 3)
		{
			RewardsMask = 0;
		}
	}
	
	/// <summary>
	/// Both cleanup flags are true exactly when the node has three stars; the rewards mask follows
	/// the same star rule.
	/// </summary>
	public void UpdateFrom(MM.Online.Models.ServerEventMap.Node nodeData)
	{
		Unlocked = nodeData.Unlocked;
		Stars = nodeData.Stars;
		Started = nodeData.Started;
		Finished = nodeData.Finished;

		CleanupStarted = Stars == 3? true : false;
		CleanupFinished = Stars == 3? true : false;

		if(Stars == 0)
		{
			RewardsMask = 7;
		}
		else if (Stars == 1)
		{
			RewardsMask = 6;
		}
		else if (Stars == 2)
		{
			RewardsMask = 4;
		}
		else if (Stars == 3)
		{
			RewardsMask = 0;
		}	
	}
	
	public void SetCleanupTime(DateTime cleanupTime)
	{
		CleanupTime = cleanupTime;
	}

	/// <summary>
	/// Event maps first look up a story keyed by the node number with an _EVENT suffix, then fall
	/// back to the node identifier, and take assets from the selected event's asset bundle.
	/// </summary>
	public void Start()
	{
		

		StoryDefinition story = null;
		AssetBundle bundle = null;

		if (PlayerState.Instance.IsInEventMap)
		{
			StoryDatabase eventStoryDatabase = EventsService.Instance.CustomStoryDatabase;
			
			if(eventStoryDatabase != null)
			{
				story = eventStoryDatabase.GetStory(LocalizationUtils.Format("{0}_EVENT", Definition.Number));

				if(story == null)
				{
					story = eventStoryDatabase.GetStory(Definition.Identifier);
				}
			}

			bundle = EventsService.Instance.Selected.AssetBundle;
		}
		else
		{
			story = StoryDatabase.Instance.GetStory(Definition.Identifier);
		}

		// always show first node's story
		if ((!Started || Number == 1) && story != null && story.Start.Count > 0)
		{
			StoryScreenContext context = new StoryScreenContext(bundle);
			context.Definition = story;
			context.Type = StoryType.MapNodeStart;
			context.Node = this;
			context.FirstBattle = !PlayerState.Instance.IsInEventMap && Number == 1;
			WindowFlow.Instance.Trigger<StoryScreenContext>("Story", context);
		}
		else
		{
			WindowFlow.Instance.Trigger<MapNode>("MapNode", this);
		}

		// Started is set only after the window is triggered, so the check above sees the previous
		// value; the handler is told last.
		Started = true;
		m_handler.NodeStarted(this);
	}

	/// <summary>
	/// The end story shows only when showStory is set, the node was not finished before this call
	/// and the story has end entries. Finished is set afterwards, so later calls never replay it.
	/// The player monster list is cleared after the handler is notified.
	/// </summary>
	public void Finish(bool showStory)
	{
		Achievements.NodeFinished(this);

		if (showStory)
		{
			var database = PlayerState.Instance.IsInEventMap ? EventsService.Instance.CustomStoryDatabase : StoryDatabase.Instance;
			var story = database != null ? database.GetStory(Definition.Identifier) : null;
			var bundle = PlayerState.Instance.IsInEventMap ? EventsService.Instance.Selected.AssetBundle : null;

			if (!Finished && story != null && story.End.Count > 0)
			{
				StoryScreenContext context = new StoryScreenContext(bundle);
				context.Definition = story;
				context.Type = StoryType.MapNodeEnd;
				WindowFlow.Instance.Trigger<StoryScreenContext>("Story", context);
			}
		}

		Finished = true;
		m_handler.NodeFinished(this);
		m_playerMonsters.Clear();
	}

	public void StartCleanup()
	{
		// no-op
	}

	public void FinishCleanup()
	{
		// no-op
	}

	/// <summary>
	/// On event maps the monster is derived from the player's master level. Every opponent is then
	/// marked as an opponent, flagged as boss or not, and given the spawn's boss HP multiplier and
	/// preferred skill.
	/// </summary>
	private MonsterDefinition CreateOpponentMonsterDefinition(MonsterSpawnDefinition monsterSpawn, bool isBoss = false)
	{
		Debug.Log("Creating: " + monsterSpawn.Identifier);
		// HACK to set correct monster definition if master level offset in event map is greater than monster within attack table offset
		MonsterDefinition monsterDef = IsEventMap? MonsterFactory.CreateMonsterDefinitionByMasterLevelOffset(monsterSpawn, (int)PlayerState.Instance.Levelling.MasterLevel) : MonsterFactory.CreateMonsterDefinition(monsterSpawn);
		monsterDef.Player = Player.Type.Opponent;
		monsterDef.BossMonster = isBoss;
		monsterDef.BossHpMultiplier = monsterSpawn.BossHpMultiplier;
		monsterDef.SkillPreference = monsterSpawn.PreferredSkill;
		return monsterDef;
	}

	/// <summary>
	/// Player monsters other than helpers take their health from the server before the enter
	/// request. On success the server start time is stored for FinishBattle's duration;
	/// context.StartSuccessful reports the outcome either way.
	/// </summary>
	public IEnumerator StartBattle(BattleContext context)
	{
		// Sync player monsters health values from server
		for (int i = 0; i < context.PlayerMonsterDefinitions.Count; ++i)
		{
			MonsterDefinition monsterDefinition = context.PlayerMonsterDefinitions[i];
			if (monsterDefinition.HelperType == HelperType.None)
			{
				monsterDefinition.Health = OnlineHelper.CurrentServerHealth(monsterDefinition);
			}
		}

		var request = MM.Online.Battle.BattleEnter(OnlineHelper.ToServerMonsterList(context.PlayerMonsterDefinitions), Number, context.HelperMonsterType);
		yield return request;

		if (request.IsSuccessful)
		{
			TimeService serverTime = MM.Online.Services.TimeService;
			m_battleStarted = serverTime.ComputedCurrentServerTime;
			Tracking.LevelStart(this, false);
			context.StartSuccessful = true;
			MercRefresh.Instance.OnBattleStart();
		}
		else
		{
			context.StartSuccessful = false;
		}
	}

	/// <summary>
	/// Victories block visual currency updates before the end request goes out. On success the
	/// seconds elapsed since m_battleStarted are truncated to an int for tracking (95.7 s becomes
	/// 95) and the results are filled in; on failure the battle is aborted with the request.
	/// </summary>
	public IEnumerator FinishBattle(BattleContext context, BattleVictoryType victory)
	{
		// Block visual currency changes for beginning of Victory screens
		if (victory != BattleVictoryType.Defeat)
		{
			PlayerState.Instance.Wallet.BlockVisualCurrencyUpdate = true;
		}

		var request = new MM.Online.BattleEndSubmission(OnlineHelper.ToServerMonsterList(context.PlayerMonsters), 0L);
		yield return request;

		if (request.IsSuccessful)
		{
			TimeService serverTime = MM.Online.Services.TimeService;
			double timeElapsed = serverTime.ComputedCurrentServerTime.Subtract(m_battleStarted).TotalSeconds;
			Tracking.LevelEnd(this, victory, Stars, (int) timeElapsed, context.PlayerMonsterDefinitions);
			BattleResults.Instance.PopulateResults(request, victory);
		}
		else
		{
			BattleResults.Instance.AbortBattle(request);
		}
	}

	private MapNodeDefinition m_definition;
	private MonsterDefinition m_bossDefinition;
	private IMapProgression m_handler;
	private DateTime m_battleStarted;

	private List<MonsterDefinition> m_playerMonsters = new List<MonsterDefinition>();
}
