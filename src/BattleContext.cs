/*
 * Holds the state of one battle built from an IBattleState, which SetupBattle must supply before
 * any property or start path is used. SetupWaves copies the context's waves into per-wave monster
 * entries, then the context's StartBattle runs with this object, and the outcome is read from
 * StartSuccessful: on true the window flow moves to "Game", otherwise OnStartBattleFailed fires.
 * Attach subscribes to the battle's end event, which records the winner and cleans up spawned
 * player monsters and the current wave. Load promotes a cached wave to the current one, and
 * ResetBattleFromPosition rebuilds the waves to replay the current one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Definitions;
using Fabric;
using MelriLor.Core;
using UnityEngine;

public partial class BattleContext : Singleton<BattleContext>
{
    /// <summary>
    /// Default per-monster loading window in seconds, used by AttemptLoadMonsterGraphics through
    /// m_secondsToWaitForMonsterCurrent.
    /// </summary>
    private const float c_maxSecondsToWaitForSingleMonsterLongLoad = 5f;
    private const float c_maxSecondsToWaitForSingleMonsterShortLoad = 2f;
    /// <summary>
    /// Overall budget in seconds for a battle load, counted from the moment PrepareBattleLoad is
    /// called.
    /// </summary>
    private const float c_maxSecondsToWaitForBattleLoad = 30f;

    public Action OnStartBattleFailed = null;

    private Battle m_battle = null;

    /// <summary>
    /// Added to the current time in AttemptLoadMonsterGraphics, so each call gets at least this
    /// many seconds even after the battle budget has run out.
    /// </summary>
    private float m_secondsToWaitForMonsterCurrent = c_maxSecondsToWaitForSingleMonsterLongLoad;

    [SerializeField]
    private List<BattleWaveMonsters> m_waves;
    [SerializeField]
    private BattleWaveMonsters m_currentWaveBattle;
    [SerializeField]
    private BattleWaveMonsters m_cachedWaveBattle;

    /// <summary>
    /// Searched only while null, so the first boss-flagged definition found is reused by every wave
    /// and by later SetupWaves and ResetBattleFromPosition calls.
    /// </summary>
    private MonsterDefinition m_bossMonster;

    public List<Monster> PlayerMonsters = new List<Monster>();

    private bool m_playerResourcesWasAlreadyCached = false;

    public BattleWaveMonsters CurrentWave
    {
        get
        {
            return m_currentWaveBattle;
        }
    }


    /// <summary>
    /// Returns the context's own list, so edits made here, such as health resets and passive skill
    /// clearing, change the context's definitions.
    /// </summary>
    public List<MonsterDefinition> PlayerMonsterDefinitions
    {
        get
        {
            return m_context.PlayerMonsters;
        }
    }

    public List<BattleWave> Waves
    {
        get { return m_context.Waves; }
    }

    public string BoardLayout
    {
        get
        {
            return m_context.BoardLayout;
        }
    }

    public string BackgroundId
    {
        get
        {
            return m_context.BackgroundId;
        }
    }

    public AI.Difficulty Difficulty
    {
        get { return m_context.Difficulty; }
    }

    public Definitions.HelperType HelperMonsterType
    { 
        get; 
        set; 
    }

    public bool HasNextWave
    {
        get { return m_waves.Count > 0; }
    }

    public bool CachedWave
    {
        get
        {
            return m_cachedWaveBattle != null;
        }
    }

    public BattleType BattleType
    {
        get { return m_context.BattleType; }
    }

    public Player.Type Winner
    {
        get;
        private set;
    }

    public IBattleState BattleState
    {
        get { return m_context; }
    }

    public MonsterDefinition BossMonster
    {
        get { return m_context.BossMonster; }
    }

    public bool StartSuccessful
    {
        get { return m_startSuccessful; }
        set { m_startSuccessful = value; }
    }

    public int TotalWaves
    {
        get;
        private set;
    }

    public int WaveNumber 
    { 
        get; 
        private set; 
    }

    private IBattleState m_context;
    private bool m_startSuccessful;

    #region BattleCachstartTime
    private float m_battleLoadStartTime;    
    private float m_battleLoadMaxTime;  
    
    /// <summary>
    /// Example: called at 10 s, the deadline becomes 40 s.
    /// </summary>
    public void PrepareBattleLoad()
    {        
        m_battleLoadStartTime = Time.realtimeSinceStartup;
        m_battleLoadMaxTime = m_battleLoadStartTime + c_maxSecondsToWaitForBattleLoad;
    }

    public IEnumerator AttemptLoadMonsterGraphics(List<GameObjectResource> resources)
    {
        // Later of the battle deadline and now plus the per-monster window: with a 40 s deadline,
        // a call at 20 s waits until 40 s, and a call at 38 s waits until 43 s.
        float intendedEndTime = Mathf.Max(m_battleLoadMaxTime, Time.realtimeSinceStartup + m_secondsToWaitForMonsterCurrent);

        // Loading runs as its own coroutine so the wait below can end on time without waiting for
        // it.
        Coroutine attemptLoadMonsters = StartCoroutine(LoadMonsterAttempt(resources));

        yield return WaitForMonster(resources, intendedEndTime);

        if (attemptLoadMonsters != null)
        {
            // On timeout with any non-null resource still unloaded, the loader is stopped; null
            // entries never count as pending.
            if (resources.Exists(resource => resource != null && resource.ResourceLoaded == false))
            {
                StopCoroutine(attemptLoadMonsters);
            }
        }
    }

    private IEnumerator WaitForMonster(List<GameObjectResource> resources, float endTime)
    {
        while (Time.realtimeSinceStartup < endTime)
        {
            // Ends early once every non-null resource reports loaded, so an empty or all-null list
            // finishes at once.
            if (!resources.Exists(resource => resource != null && resource.ResourceLoaded == false))
            {
                yield break;
            }

            yield return null;
        }
    }

    private IEnumerator LoadMonsterAttempt(List<GameObjectResource> resources)
    {
        for (int i = 0; i < resources.Count; ++i)
        {
            if (resources[i] != null)
            {
                // Each retain is awaited before the next one starts, so resources load one after
                // another.
                yield return resources[i].Retain();
            }
        }
    }
    #endregion

    public void SetupBattle(IBattleState context)
    {        
        this.m_context = context;
    }

    #region Wave battle
    public void ResetBattleFromPosition()
    {   
        // Index of the wave being replayed: with WaveNumber 2, wave 1 is rebuilt from the live
        // opponents and WaveNumber becomes 1.
        int waveNumber = WaveNumber-1;

        List<MonsterDefinition> playerMonsters = new List<MonsterDefinition>(this.PlayerMonsterDefinitions);
        for (int i = 0; i < playerMonsters.Count; ++i)
        {
            playerMonsters[i].Health = playerMonsters[i].MaxHealth;
        }

        for(int i = 0; i < this.m_currentWaveBattle.OpponentMonsters.Count; ++i)
        {
            // Copies each opponent's live health into its definition; this has to happen before
            // CleanUpLastBattle unloads the current wave, so the rebuilt wave keeps the damage
            // already dealt.
            this.m_currentWaveBattle.OpponentMonsters[i].Definition.Health = this.m_currentWaveBattle.OpponentMonsters[i].Health.CurrentHealth;
        }

        CleanUpLastBattle();
        List<BattleWave> waves = m_context.Waves;
        m_waves = new List<BattleWaveMonsters>(waves.Count);
        for (int i = 0; i < waves.Count; i++)
        {
            List<MonsterDefinition> definitions = new List<MonsterDefinition>();
            if (waveNumber == i)
            {
                // The replayed wave takes copies of the current definitions; all other waves are
                // refilled from the context.
                definitions.AddRange(this.m_currentWaveBattle.OpponentMonsterDefinitions);
            }
            else
            {
                definitions.AddRange(waves[i].OpponentMonsters);
            }

            m_waves.Add(new BattleWaveMonsters
                        {
                            OpponentMonsterDefinitions = definitions,
                            Boss = this.m_bossMonster,
                        }
            );
        }

        WaveNumber = waveNumber;
        // Skips SetupWaves, which would replace the rebuilt waves and reset WaveNumber to 0.
        StartCoroutine(ReloadBattle());
    }
    
    private IEnumerator ReloadBattle()
    {
        BattleResults.Instance.StartBattle(m_context);
        yield return LoadBattle();
    }

    #endregion
    
    private void SetupWaves()
    {
        List<BattleWave> waves = m_context.Waves;
        // Set before the context starts the battle, so a failure has to clear it through
        // StartSuccessful.
        m_startSuccessful = true;
        m_waves = new List<BattleWaveMonsters>(waves.Count);
        for (int i = 0; i < waves.Count; i++)
        {
            if (m_bossMonster == null)
            {
                m_bossMonster = waves[i].OpponentMonsters.Find(m => m.BossMonster);
            }
            m_waves.Add(new BattleWaveMonsters
                {
                    OpponentMonsterDefinitions = waves[i].OpponentMonsters,
                    Boss = m_bossMonster,
                }
            );
        }

        TotalWaves = waves.Count;
        WaveNumber = 0;

        BattleResults.Instance.StartBattle(m_context);
    }

    /// <summary>
    /// Variant for callers that wait on the start: on success it ends the loading display and hides
    /// the request blocker before switching to "Game".
    /// </summary>
    public IEnumerator LoadBattleRoutine()
    {
        SetupWaves();

        yield return m_context.StartBattle(this);

        if (m_startSuccessful)
        {
            if (BootLoader.Exists) BootLoader.Instance.Loading(false);
            RequestBlockerScreen.Instance.Hide();
            BootLoader.Instance.LoadingDetailText = "INITIATING_BATTLE";
            WindowFlow.Instance.Trigger("Game");
        }
        else
        {
            if (OnStartBattleFailed != null)
                OnStartBattleFailed();
        }

        // Cleared after each attempt, so a failure handler fires at most once and must be set
        // again before the next start.
        OnStartBattleFailed = null;
    }

    /// <summary>
    /// Starts without waiting: the loading display is shown and the result arrives through the
    /// window flow or OnStartBattleFailed.
    /// </summary>
    public void StartBattle()
    {
        SetupWaves();
        StartCoroutine( LoadBattle() );
    }

    private IEnumerator LoadBattle()
    {
        if (BootLoader.Exists)
        {
            BootLoader.Instance.Loading(true);
        }

        BootLoader.Instance.LoadingDetailText = "CONTACTING_SERVER";
        
        yield return m_context.StartBattle( this );

        if (m_startSuccessful)
        {
            BootLoader.Instance.LoadingDetailText = "INITIATING_BATTLE";
            WindowFlow.Instance.Trigger( "Game" );
        }
        else
        {
            // On failure the loader is dismissed before the failure handler runs.
            BootLoader.Instance.Loaded();

            if (OnStartBattleFailed != null)
                OnStartBattleFailed();
        }

        OnStartBattleFailed = null;
    }

    public void Attach(Battle battle)
    {
        m_battle = battle;
        m_battle.BattleEnded += OnBattleEnded;
    }

    /// <summary>
    /// m_battle stays null until Attach runs, so Detach must come after Attach.
    /// </summary>
    public void Detach()
    {
        m_battle.BattleEnded -= OnBattleEnded;
    }

    /// <summary>
    /// Unloads the current wave, clears passive boost skills on the player definitions, destroys
    /// the spawned player monster objects and empties PlayerMonsters.
    /// </summary>
    private void CleanUpLastBattle()
    {
        if (m_currentWaveBattle != null)
        {
            m_currentWaveBattle.Unload();
        }

        for (int i = 0; i < PlayerMonsterDefinitions.Count; ++i)
        {
            PlayerMonsterDefinitions[i].PassiveBoostSkillDefinitions.Clear();
        }

        PlayerMonsters.ForEach(m => Destroy(m.gameObject));
        PlayerMonsters.Clear();

        m_playerResourcesWasAlreadyCached = false;
    }

    private void OnBattleEnded(Player.Type winner)
    {
        Winner = winner;

        CleanUpLastBattle();
    }

    public IEnumerator Load()
    {
        if (m_currentWaveBattle != null)
        {
            m_currentWaveBattle.Unload();
        }

        // With nothing cached, caching runs now; otherwise the wait covers only the already cached
        // wave finishing its load.
        if (m_cachedWaveBattle == null)
        {
            yield return Cache(false);
        }
        else
        {
            yield return new WaitUntil(() => m_cachedWaveBattle.IsLoaded);
        }

        // Whatever the cache slot holds becomes the current wave, and emptying the slot turns
        // CachedWave false.
        m_currentWaveBattle = m_cachedWaveBattle;
        m_cachedWaveBattle = null;
    }

    public IEnumerator FinishBattle(BattleVictoryType victoryType)
    {
        yield return m_context.FinishBattle(this, victoryType);
    }
}
