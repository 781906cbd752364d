/*
 * Runs one monster battle scene between a human side and an opponent side. It holds each side's
 * monster list and the one active monster per side, picks attacker and defender pools by status
 * effects, and applies damage, splitting life-linked hits across both linked monsters. Setup runs
 * OnEnable, then ResetBattle, StartBattle and StartBoard, and NextTurn advances turns.
 * WaveBattleOver either submits results in the background and queues MoveToNextWave, which
 * rebuilds only the opponent team, or submits final results, clears state and opens a closing
 * window. Animations come in through the public delegate and Func fields, which default to doing
 * nothing or returning null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;

public class Battle : SceneSingleton<Battle>
{
    public Board Board;
    public System.Action<Battle> BattleStarting = delegate { };
    public System.Action<Battle> BattleStarted = delegate { };
    public System.Action<Battle> BattleReset = delegate { };
    public System.Action<Battle, bool> BeforeNewWave = delegate { };
    public System.Action<Battle, bool> AfterNewWave = delegate { };
    public System.Action<Player.Type> OnMonsterOverKill = delegate { };
    /// <summary>
    /// Each sequence Func returns null by default, and yielding null inside a Unity coroutine just
    /// waits one frame, so an unset sequence adds a frame of delay rather than an error.
    /// </summary>
    public System.Func<IEnumerator> PlayIntroAnimSeq = () => { return null; };
    public System.Func<IEnumerator> BattleWaveEndSeq = () => { return null; };
    public System.Func<IEnumerator> BattleWaveStartSeq = () => { return null; };

    public System.Func<Monster, int, IEnumerator> DoFinalBlowSeq = (a, b) => { return null; };
    public System.Func<Monster, int, IEnumerator> DoPlayerDeathSeq = (a, b) => { return null; };

    [SerializeField]
    private Player m_playerOne;
    [SerializeField]
    private Player m_playerTwo;
    /// <summary>
    /// Taken from the BattleContext singleton in OnEnable and detached in OnDisable.
    /// </summary>
    private BattleContext m_battleContext;
    public Monster OpponentMonster;
    public Monster PlayerMonster;
    [SerializeField]
    private GameObject m_raidTimer;
    [SerializeField]
    private TextTimer m_raidTimerText;
    [SerializeField]
    private UnityEngine.UI.Slider m_raidTimerBar;

    private List<Monster> m_playerMonsters = new List<Monster>();
    private List<Monster> m_opponentMonsters = new List<Monster>();
    private BattleResults m_battleResults;
    /// <summary>
    /// Makes WaveBattleOver run one at a time, since a later call waits while this is set. The raid
    /// timer also checks it before forcing an OutOfTime ending.
    /// </summary>
    private bool m_executingEndWave;
    /// <summary>
    /// Set while SubmitBattleProcess runs. MoveToNextWave waits for it to clear before it rebuilds
    /// the opponent team.
    /// </summary>
    private bool m_submittingBattleProcess;
    /// <summary>
    /// Rebuilt by every DamageMonster call, so ApplyOverkill acts only on the monsters hit by the
    /// most recent damage.
    /// </summary>
    public List<Monster> DefenderMonsters = new List<Monster>();

    /// <summary>
    /// Seconds between raising MonsterAttacked and applying damage when the attack is animated.
    /// </summary>
    private float m_attackWaitTime = 0.75f;

    public System.Action<Player.Type, Monster, Monster> MonsterActivated = delegate { };
    public System.Action<Monster, Monster, float> MonsterAttacked = delegate { };
    public System.Action<Monster, Monster, bool> MonsterAttackFinished = delegate { };
    public System.Action<Player.Type> BattleEnded = delegate { };
    public System.Action<Player.Type> WaveOver = delegate { };

    public Player.Type AttackerPlayer;
    public System.Action<int> RemainingTurnsChanged;

    public static System.Action<Battle> BattleStartedGlobal = delegate { };

    public List<MonsterAttack> MonsterAttacks = new List<MonsterAttack>();
    public List<MonsterAttack> PlayerMonsterAttacks = new List<MonsterAttack>();
    public List<MonsterAttack> OpponentMonsterAttacks = new List<MonsterAttack>();

    #region Properties

    public Player PlayerOne { get { return m_playerOne;} }
    public Player PlayerTwo { get { return m_playerTwo; } }
    public int TurnsPlayed { get; private set; }
    public BattleContext BattleContext { get { return m_battleContext; } }
    /// <summary>
    /// Depends on AttackerPlayer, so these two properties swap lists when the attacking side
    /// changes.
    /// </summary>
    public List<Monster> AttackingMonsters { get { return AttackerPlayer == Player.Type.Human ? m_playerMonsters : m_opponentMonsters; } }
    public List<Monster> DefendingMonsters { get { return AttackerPlayer == Player.Type.Human ? m_opponentMonsters : m_playerMonsters; } }
    public List<Monster> PlayerMonsters { get { return m_playerMonsters; } }
    public List<Monster> OpponentMonsters { get { return m_opponentMonsters; } }
    #endregion Properties

    public List<Monster> GetAdversaryMonsters(Player.Type player)
    {
        return player == Player.Type.Human ? OpponentMonsters : PlayerMonsters;
    }

    public List<Monster> GetTeamMonsters(Player.Type player)
    {
        return player == Player.Type.Human ? PlayerMonsters : OpponentMonsters;
    }

    public Monster GetAdversaryMonster(Player.Type player)
    {
        return player == Player.Type.Human ? OpponentMonster : PlayerMonster;
    }

    public Monster GetAttackingMonster(Player.Type player)
    {
        return player == Player.Type.Human ? PlayerMonster : OpponentMonster;
    }

    public Player GetAdversary(Player.Type player)
    {
        return player == Player.Type.Human ? PlayerTwo : PlayerOne;
    }

    /// <summary>
    /// Gets the appropiate monsters for attack
    /// </summary>
    public void GetAttackingMonsters(Player.Type player, List<Monster> attackers)
    {
        // Appends to the caller's list without clearing it, in priority tiers: living enraged
        // monsters, else living untrapped ones, else living trapped ones. For a pool of A (alive,
        // trapped), B (alive) and C (dead, enraged), the first tier finds nothing because C is
        // dead, so the second tier yields only B. If the list already holds entries, the fallback
        // tiers are skipped.
        List<Monster> pool = player == Player.Type.Human ? m_playerMonsters : m_opponentMonsters;

        for (int i = 0; i < pool.Count; i++)
        {
            var monster = pool[i];

            if (monster.Health.Alive && monster.CombatBehaviours.Enraged)
            {
                attackers.Add(monster);
            }
        }

        if (attackers.Count == 0)
        {
            for (int i = 0; i < pool.Count; i++)
            {
                var monster = pool[i];

                if (monster.Health.Alive && !monster.CombatBehaviours.Trapped)
                {
                    attackers.Add(monster);
                }
            }

            if (attackers.Count == 0)
            {
                for (int i = 0; i < pool.Count; i++)
                {
                    var monster = pool[i];
                    if (monster.Health.Alive && monster.CombatBehaviours.Trapped)
                    {
                        attackers.Add(monster);
                    }
                }
            }
        }
    }

    public void GetDefendingMonsters(Player.Type player, List<Monster> defenders)
    {
        // Same tiered fill as GetAttackingMonsters, but it draws on the adversary's pool: taunted
        // living monsters first, else living non-stealthed ones, else living stealthed ones.
        List<Monster> pool = GetAdversaryMonsters(player);

        for (int i = 0; i < pool.Count; i++)
        {
            var monster = pool[i];

            if (monster.Health.Alive && monster.CombatBehaviours.Taunted)
            {
                defenders.Add(monster);
            }
        }

        if (defenders.Count == 0)
        {
            for (int i = 0; i < pool.Count; i++)
            {
                var monster = pool[i];
                if (monster.Health.Alive && !monster.CombatBehaviours.Stealthed)
                {
                    defenders.Add(monster);
                }
            }

            if (defenders.Count == 0)
            {
                for (int i = 0; i < pool.Count; i++)
                {
                    var monster = pool[i];
                    if (monster.Health.Alive && monster.CombatBehaviours.Stealthed)
                    {
                        defenders.Add(monster);
                    }
                }
            }
        }
    }

    public void AddMonsters(Player.Type player, List<Monster> monsters)
    {
        List<Monster> source = (player == Player.Type.Human ? m_playerMonsters : m_opponentMonsters);
        // Appends without checking for duplicates, then activates each GameObject so the monsters
        // appear in the scene.
        source.AddRange(monsters);

        for (int i = 0; i < monsters.Count; i++)
		{
            monsters[i].gameObject.SetActive(true);
		}
    }

    public void ActivateMonster(Player.Type player, Monster monster)
    {
        // Replaces the side's active monster. The previous one is deactivated only if it exists,
        // and listeners receive it even when it is null.
        Monster previous = null;

        if (player == Player.Type.Human)
        {
            previous = PlayerMonster;
            PlayerMonster = monster;
        }
        else
        {
            previous = OpponentMonster;
            OpponentMonster = monster;
        }

        if (previous)
        {
            previous.Deactivate();
        }

        monster.Activate();
        MonsterActivated.Invoke(player, previous, monster);
    }

    public void Attack(Monster source, Monster destination, int gemCount)
    {
        // Only charges the source's attacker with the gem count; no damage is dealt here.
        source.Attacker.Charge(gemCount);
    }

    public IEnumerator AttackMonster(Monster source, Monster destination, float damage, bool withAttackAnim, bool wasCritical)
    {
        // Raised before any waiting so listeners can start the attack animation while damage is
        // held back for m_attackWaitTime.
        MonsterAttacked.Invoke(source, destination, damage);

        if(withAttackAnim)
        {
            yield return new WaitForSeconds(m_attackWaitTime);
            DamageMonster(source, destination, damage, wasCritical);
        }
        else {
            DamageMonster(source, destination, damage, wasCritical);
        }
    }

    public IEnumerator ApplyOverkill()
    {
        // Waits for the longest overkill time among the last defenders. For example, times of 0.4
        // and 1.2 give a 1.2-second wait. If every time is 0, the method ends at once and
        // OnMonsterOverKill is not raised.
        var waitTime = 0f;

        for (int i = 0; i < DefenderMonsters.Count; i++)
        {
            var defenderWaveTime = DefenderMonsters[i].ApplyOverkill();
            waitTime = Mathf.Max(waitTime, defenderWaveTime);
        }

        if (waitTime == 0f)
            yield break;

        OnMonsterOverKill(AttackerPlayer);
        yield return new WaitForSeconds(waitTime);
    }

    private void DamageMonster(Monster source, Monster destination, float damage, bool wasCritical)
    {
        // With a life link, each linked monster takes the full damage with the link flag set, and
        // each gets its own MonsterAttackFinished. Without a link, only the destination is hit.
        DefenderMonsters.Clear();
        if (destination.CombatBehaviours.LifeLink != null)
        {
            var lifeLinkedMonster1 = destination.CombatBehaviours.LifeLink.LinkedMonster1;
            var lifeLinkedMonster2 = destination.CombatBehaviours.LifeLink.LinkedMonster2;
            MM.Log.DebugRed("Life-link damage to monster {0} and {1}", lifeLinkedMonster1.Definition.LocalizedName, lifeLinkedMonster2.Definition.LocalizedName);
            lifeLinkedMonster1.Attack(source, damage, true);
            lifeLinkedMonster2.Attack(source, damage, true);
            DefenderMonsters.Add(lifeLinkedMonster1);
            DefenderMonsters.Add(lifeLinkedMonster2);
            MonsterAttackFinished.Invoke(source, lifeLinkedMonster1, wasCritical);
            MonsterAttackFinished.Invoke(source, lifeLinkedMonster2, wasCritical);
        }
        else
        {
            destination.Attack(source, damage, false);
            DefenderMonsters.Add(destination);
            MonsterAttackFinished.Invoke(source, destination, wasCritical);
        }
    }

    public IEnumerator WaveBattleOver(BattleVictoryType victoryType, Monster lastMonster, int damage)
    {
        // Waits out any ending already in progress before claiming the flag for this one.
        yield return new WaitWhile(() => { return m_executingEndWave; });
        m_executingEndWave = true;

        // Only a loss, or a win with no next wave, counts as finished. Retreated and OutOfTime
        // skip the final-blow and death sequences but still reach the final-submit branch below.
        bool battleFinished = victoryType == BattleVictoryType.Lost || ( victoryType == BattleVictoryType.Won  && !m_battleContext.HasNextWave);
        // Any outcome other than Won, including Retreated and OutOfTime, counts as an opponent
        // victory.
        Player.Type victor = victoryType == BattleVictoryType.Won ? Player.Type.Human : Player.Type.Opponent;

        if (battleFinished)
        {
            if (victor == Player.Type.Human)
            {
                yield return DoFinalBlowSeq(lastMonster, damage);
                // After the final-blow sequence, deals the monster its full current health so it
                // ends dead whatever the sequence did.
                lastMonster.Health.Damage(lastMonster.Health.CurrentHealth);
            }
            else
            {
                yield return DoPlayerDeathSeq(lastMonster, damage);
            }
        }

        WaveOver(victor);

        yield return null;

        // Hides the loading indicator for every outcome except a win that moves on to the next
        // wave.
        if (battleFinished || victoryType == BattleVictoryType.Retreated || victoryType == BattleVictoryType.OutOfTime)
        {
            if (SceneSingleton<BootLoader>.Exists)
            {
                SceneSingleton<BootLoader>.Instance.Loading(false);
            }
        }

        // Between waves, results are submitted without waiting and the flag is cleared at once.
        // MoveToNextWave is queued on BattleFlow and itself waits for the submission to finish
        // before rebuilding the opponent.
        if (victoryType == BattleVictoryType.Won && m_battleContext.HasNextWave)
        {
            StartCoroutine(SubmitBattleProcess(victoryType, false));
            BattleFlow flow = GetComponent<BattleFlow>();
            flow.EnqueueLast(MoveToNextWave());
            m_executingEndWave = false;
        }
        else
        {
            // The final branch waits for submission and never clears m_executingEndWave, so a
            // later raid-timer expiry cannot start a second ending.
            yield return SubmitBattleProcess(victoryType, true);

            var trigger = GetComponent<ScreenRecorderTrigger>();
            if(trigger != null)
            {
                trigger.DoAction();
                Singleton<PlatformServices>.Instance.ScreenRecorder.ShowPreviewWhenAvailable(ScreenRecorderSettings.Moment.CampaignBattle, true);
            }
            
            CleanupBattle();
            BattleEnded(victoryType == BattleVictoryType.Won ? Player.Type.Human : Player.Type.Opponent);

            TimeScaleManager.Flush();

            // Vault battles always go to the raid results window. Other battles open the window
            // named after the outcome unless the results were aborted, in which case they exit.
            if (m_battleContext.BattleType == BattleType.Vault)
            {
                Singleton<WindowFlow>.Instance.Trigger("AllianceRaidResults");
            }
            else
            if (!Singleton<BattleResults>.Instance.Aborted)
            {
                StartCoroutine(MenuCoroutine(victoryType));
            }
            else
            {
                Singleton<WindowFlow>.Instance.Trigger("Exit");
            }
        }
    }

    public void Retreat()
    {
        StartCoroutine(WaveBattleOver(BattleVictoryType.Retreated, null, 0));
    }

    /// <summary>
    /// Wave results are always submitted. FinishBattle runs only on the last wave or when the wave
    /// was not won.
    /// </summary>
    private IEnumerator SubmitBattleProcess(BattleVictoryType victoryType, bool lastWave)
    {
        m_submittingBattleProcess = true;

        yield return m_battleResults.SubmitWaveResults(m_battleContext, victoryType == BattleVictoryType.Won, lastWave);

        if (lastWave || victoryType != BattleVictoryType.Won)
        {
            yield return m_battleContext.FinishBattle(victoryType);
        }

        m_submittingBattleProcess = false;
    }

    /// <summary>
    /// Bypasses WaveBattleOver entirely: no submission, no cleanup, and no end-wave guard. It sets
    /// the results' victory type directly to Won or Retreated.
    /// </summary>
    public void ForceBattleOver(bool victory)
    {
        Player.Type victor = victory ? Player.Type.Human : Player.Type.Opponent; ;
        BattleEnded(victor);
        m_battleResults.VictoryType = victory ? BattleVictoryType.Won : BattleVictoryType.Retreated;
        StartCoroutine(MenuCoroutine(victory ? BattleVictoryType.Won : BattleVictoryType.Retreated));
    }

    /// <summary>
    /// Waits a frame, then triggers a window using the enum name, for example "Won" or "Retreated".
    /// </summary>
    private IEnumerator MenuCoroutine(BattleVictoryType victoryType)
    {
        yield return null;
        Singleton<WindowFlow>.Instance.Trigger(victoryType.ToString());
    }

    private void Awake()
    {
        // Cached once. StartBoard, MoveToNextWave and ResetBattle all use this board.
        Board = SceneSingleton<Board>.Instance;
    }

    private void OnEnable()
    {
        m_battleContext = Singleton<BattleContext>.Instance;
        m_battleContext.Attach(this);
        m_battleResults = Singleton<BattleResults>.Instance;

        // Only Vault battles show the raid timer. Their battle state is cast to RaidBattle to read
        // its end time.
        if (m_battleContext.BattleType == BattleType.Vault)
        {
            m_raidTimer.SetActive(true);
            var bs = (RaidBattle)m_battleContext.BattleState;
            m_raidTimerText.Expires = bs.EndTime;
            StartCoroutine(UpdateRaidTimerCoroutine());
        }
    }

    private void OnDisable()
    {
        if (m_battleContext)
            m_battleContext.Detach();
        m_battleResults = null;
    }

    /// <summary>
    /// Every half second the bar shows remaining time over BattleLength, so 90 of 180 seconds gives
    /// 0.5. When the timer finishes and no ending is running, time scale is set to 0 and the
    /// OutOfTime ending runs.
    /// </summary>
    private IEnumerator UpdateRaidTimerCoroutine()
    {
        var alliance = Singleton<PlayerState>.Instance.Alliance;
        var battleContext = alliance.RaidBattleContext;
        while (!m_raidTimerText.Finished)
        {
            var timeSpan = m_raidTimerText.RemainingTime;
            var secondsRemaining = (float)timeSpan.TotalSeconds;
            m_raidTimerBar.value = secondsRemaining / battleContext.BattleLength;
            yield return new WaitForSeconds(0.5f);
        }

        if (!m_executingEndWave)
        {
            TimeScaleManager.ApplyTimeScale(0);
            yield return WaveBattleOver(BattleVictoryType.OutOfTime, null, 0);
        }
    }

    /// <summary>
    /// Both players are set up with the same Combat component before the board coroutine starts.
    /// </summary>
    private void StartBattle(bool resetBoard = true)
    {
        var combat = GetComponent<Combat>(); ;
        PlayerOne.SetupBattle(this, combat);
        PlayerTwo.SetupBattle(this, combat);
        StartCoroutine(StartBoard(resetBoard));
    }

    /// <summary>
    /// With reset, fires BattleStarting, initialises the board, plays the intro and pushes a board
    /// lock. With or without reset, the board and animation blocking are then released and the
    /// start events fire.
    /// </summary>
    private IEnumerator StartBoard(bool reset = true)
    {
        if (reset)
        {
            BattleStarting(this);
            yield return Board.Initialise();
            yield return PlayIntroAnimSeq();
            Board.PushLock();
        }

        Board.Busy = false;
        GetComponent<BattleAnimSequences>().IsBlocked = false;
        AfterNewWave(this, true);
        BattleStarted(this);
        Battle.BattleStartedGlobal(this);
        Funnel.TrackNodeBattle();
    }

    /// <summary>
    /// Caching starts in parallel with the wave-end sequence. The next wave is loaded before the
    /// submission wait, so the opponent is rebuilt only after both loading and submission are done.
    /// </summary>
    private IEnumerator MoveToNextWave()
    {
        StartCoroutine(m_battleContext.Cache(false));
        yield return BattleWaveEndSeq();

        BeforeNewWave(this, false);
        yield return m_battleContext.Load();
        yield return new WaitWhile(() => { return m_submittingBattleProcess; });

        PlayerTwo.ResetBattle();
        // Only the opponent side is reset and cleared, so the human team and its state carry over
        // into the new wave.
        m_opponentMonsters.Clear();
        var combat = GetComponent<Combat>();
        PlayerTwo.SetupBattle(this, combat);

        yield return BattleWaveStartSeq();
        AfterNewWave(this, false);

        // Unlocks player input and pops the board lock pushed during the wave transition. The
        // damage text is shown only when the human side attacks.
        var player = PlayerOne as HumanPlayer;
        player.LockAllActions = false;
        Board.PopNoDarkenLock();
        if (AttackerPlayer == Player.Type.Human)
            PlayerMonster.MonstersCard.ShowDamageText();
    }

    /// <summary>
    /// Empties both teams and the turn count but leaves PlayerMonster and OpponentMonster as they
    /// are.
    /// </summary>
    private void CleanupBattle()
    {
        MelriLor.Core.Log.Debug("Cleanup Battle");
        m_playerMonsters.Clear();
        m_opponentMonsters.Clear();
        TurnsPlayed = 0;
    }

    /// <summary>
    /// Order matters: the board is reset first, listeners see BattleReset before the players reset,
    /// and StartBattle runs last on the emptied lists.
    /// </summary>
    public void ResetBattle(bool resetBoard = true)
    {
        if (resetBoard)
        {
            Board.Reset();
        }
        BattleReset(this);
        PlayerOne.ResetBattle();
        PlayerTwo.ResetBattle();
        CleanupBattle();
        StartBattle(resetBoard);
    }

    /// <summary>
    /// Deactivates and clears both active monsters, then calls TurnFinished on every monster in
    /// both lists, dead ones included, before counting the turn.
    /// </summary>
    public void NextTurn()
    {
        if (OpponentMonster)
        {
            OpponentMonster.Deactivate();
            OpponentMonster = null;
        }

        if (PlayerMonster)
        {
            PlayerMonster.Deactivate();
            PlayerMonster = null;
        }

        PlayerMonsters.ForEach((m) => m.TurnFinished());
        OpponentMonsters.ForEach((m) => m.TurnFinished());
        TurnsPlayed++;
    }
}
