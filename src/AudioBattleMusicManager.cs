/*
 * Drives the battle music by turning battle events into switch states on one music event, and into
 * mixer snapshots while a skill is cast. Start begins the battle event through AudioMusicMaster
 * and moves from the intro state to the pick phase. After SetUpMusicStates binds the battle, flow
 * and player events, each handler picks a target state. The Transition methods then choose a
 * stinger from the state held in m_currentState. Switch states are set only in TransitionMusic,
 * which also records the new state, so each choice depends on the call before it.
 */
using MM;
using UnityEngine;
using UnityEngine.Audio;

public class AudioBattleMusicManager : SceneSingleton<AudioBattleMusicManager>
{
    private AudioBattleMusicTransitionIDs m_transitionIDs;
    private AudioTriggerManager m_audioTriggerManager;
    private AudioMapMusicManager m_audioMusicManager;
    private AudioTriggerIDs m_audioTriggerIDs;
    private AudioMusicMaster m_audioMusicMaster;

    private string m_battleMusicEvent;
    /// <summary>
    /// ID of the last switch state set. The Transition methods compare it with the phase IDs to
    /// pick a stinger, and Start sets it to the intro ID.
    /// </summary>
    private string m_currentState = string.Empty;

    /// <summary>
    /// Player whose pick phase fired last. It stays null until the first PickPhase, so a
    /// CombatPhase or skill event before that takes the opponent branch.
    /// </summary>
    private Player m_currentPlayer;

    [SerializeField]
    private HumanPlayer m_humanPlayer;
    [SerializeField]
    private Opponent m_opponentPlayer;
    [SerializeField]
    private BattleFlow m_battleFlow;
    [SerializeField]
    private Battle m_battle;

    [SerializeField]
    private AudioMixerSnapshot m_snapshotDefault;
    [SerializeField]
    private AudioMixerSnapshot m_snapshotSpellCasting;
    /// <summary>
    /// Blend times in seconds, passed to AudioMixerSnapshot.TransitionTo when a human skill starts
    /// and ends.
    /// </summary>
    [SerializeField]
    private float m_spellCastingTransitionTime = 0.5f;
    [SerializeField]
    private float m_DefaultTransitionTime = 0.5f;

    private void Start()
    {
        // The singletons must already exist here, and AudioMusicMaster must have run its own
        // Start, because its ID getters read references it fills there.
        m_transitionIDs = AudioBattleMusicTransitionIDs.Instance;
        m_audioTriggerManager = AudioTriggerManager.Instance;
        m_audioMusicManager = AudioMapMusicManager.Instance;
        m_audioTriggerIDs = AudioTriggerIDs.Instance;
        m_audioMusicMaster = AudioMusicMaster.Instance;
        m_battleMusicEvent = m_audioTriggerIDs.Music.MapBattleMasterID;

        // Setting the intro ID before PlayMusic makes the first move to the pick phase use the
        // wave intro stinger.
        m_currentState = m_transitionIDs.IntroPhaseID;

        PlayMusic();
    }

    /// <summary>
    /// The handlers are attached only here, so until this runs the music stays in the pick phase
    /// set by Start. A second call attaches each handler again, and each event then switches twice.
    /// </summary>
    public void SetUpMusicStates()
    {
        // Bind to events or what have you here.
        m_humanPlayer.BoardTurnUsed += OnRemainingTurnsChanged;
        m_battle.BattleStarted += OnBattleStarted;

        m_battleFlow.PlayerPickPhase += PickPhase;
        m_battleFlow.PlayerBoardPhase += BoardPhase;
        m_battleFlow.CombatPhase += CombatPhase;
        m_humanPlayer.ActiveSkillStarted += SkillPhaseStarted;
        m_humanPlayer.ActiveSkillFinished += SkillPhaseFinished;
        m_opponentPlayer.ActiveSkillStarted += SkillPhaseStarted;
        m_opponentPlayer.ActiveSkillFinished += SkillPhaseFinished;

    }

    /// <summary>
    /// Removing a handler that was never added leaves the event unchanged.
    /// </summary>
    private void OnDisable()
    {
        m_humanPlayer.BoardTurnUsed -= OnRemainingTurnsChanged;
        m_battle.BattleStarted -= OnBattleStarted;

        m_battleFlow.PlayerPickPhase -= PickPhase;
        m_battleFlow.PlayerBoardPhase -= BoardPhase;
        m_battleFlow.CombatPhase -= CombatPhase;
        m_humanPlayer.ActiveSkillStarted -= SkillPhaseStarted;
        m_humanPlayer.ActiveSkillFinished -= SkillPhaseFinished;
        m_opponentPlayer.ActiveSkillStarted -= SkillPhaseStarted;
        m_opponentPlayer.ActiveSkillFinished -= SkillPhaseFinished;
    }

    private void PlayMusic()
    {
        // The master stops the other music events and starts the battle event; the pick phase is
        // then set before any player is known.
        m_audioMusicMaster.TransitionMusic(m_audioMusicMaster.BattleMusicID);
        TransitionToPickAttackerPhase();
    }

    private void TransitionToPickAttackerPhase()
    {
        // get right transition
        string transition = null;

        // Example: after an opponent's attack the next human pick plays the combat-to-pick
        // stinger. From any other state, transition stays null and only the switch changes.
        if (m_currentState == m_transitionIDs.OpponentAttackPhaseID)
        {
            transition = m_audioTriggerIDs.Music.OpponentCombatToPlayerPickPhase;
        }
        else if (m_currentState == m_transitionIDs.IntroPhaseID)
        {
            transition = m_audioTriggerIDs.Music.WaveIntroToPlayerPickPhase;
        }

        TransitionMusic(m_transitionIDs.PickPhaseID, transition);
    }

    private void TransitionToBoardPhaseOne()
    {
        // get right transition
        string transition = null;

        // Only a change straight from the pick phase gets a stinger into board part one.
        if (m_currentState == m_transitionIDs.PickPhaseID)
        {
            transition = m_audioTriggerIDs.Music.PlayerPickPhaseToBoardPhasePartOne;
        }

        TransitionMusic(m_transitionIDs.BoardPhasePartOneID, transition);
    }

    private void TransitionToBoardPhaseTwo()
    {
        // get right transition
        string transition = null;

        // Part two is reached from part one when one board turn is left, or from the human attack.
        // Other states switch without a stinger.
        if (m_currentState == m_transitionIDs.BoardPhasePartOneID)
        {
            transition = m_audioTriggerIDs.Music.BoardPhasePartOneToBoardPhasePartTwo;
        }
        else if (m_currentState == m_transitionIDs.HumanAttackPhaseID)
        {
            transition = m_audioTriggerIDs.Music.PlayerCombatToBoardPhasePartTwo;
        }

        TransitionMusic(m_transitionIDs.BoardPhasePartTwoID, transition);
    }

    private void TransitionToHumanAttackPhase()
    {
        // get right transition
        string transition = null;

        if (m_currentState == m_transitionIDs.BoardPhasePartTwoID)
        {
            transition = m_audioTriggerIDs.Music.BoardPhasePartTwoToPlayerCombat;
        }

        TransitionMusic(m_transitionIDs.HumanAttackPhaseID, transition);
    }

    private void TransitionToOpponentTurn()
    {
        // get right transition
        string transition = null;

        // Start has already moved the state to the pick phase, so when the opponent picks first
        // this switches with no stinger.
        if (m_currentState == m_transitionIDs.HumanAttackPhaseID)
        {
            transition = m_audioTriggerIDs.Music.PlayerCombatToOpponentsTurn;
        }
        else if (m_currentState == m_transitionIDs.IntroPhaseID)
        {
            transition = m_audioTriggerIDs.Music.WaveIntroToOpponentsTurn;
        }

        TransitionMusic(m_transitionIDs.OpponentTurnPhaseID, transition);
    }

    private void TransitionToOpponentAttackPhase()
    {
        // get right transition
        string transition = null;

        // Only a change from the opponent's turn gets the stinger into the opponent's combat.
        if (m_currentState == m_transitionIDs.OpponentTurnPhaseID)
        {
            transition = m_audioTriggerIDs.Music.OpponentsTurnToOpponentCombat;
        }

        TransitionMusic(m_transitionIDs.OpponentAttackPhaseID, transition);
    }

    /// <summary>
    /// Uses the any-state stinger whatever the previous state was.
    /// </summary>
    private void TransitionToFinalBlow()
    {
        // get right transition
        string transition = m_audioTriggerIDs.Music.AnyStateToFinalBlow;

        TransitionMusic(m_transitionIDs.FinalBlowPhaseID, transition);
    }

    /// <summary>
    /// Changes only the mixer snapshot, leaving the switch and m_currentState as they are, so phase
    /// tracking is unaffected by skills.
    /// </summary>
    private void TransitionSpellCast()
    {
        // get right transition
        string transition = null;

        TransitionToSnapshot(m_snapshotSpellCasting, m_spellCastingTransitionTime);
    }

    private void TransitionSpellCastEnd()
    {
        // get right transition
        string transition = null;

        TransitionToSnapshot(m_snapshotDefault, m_DefaultTransitionTime);
    }

    private void TransitionMusic(string to, string transition = null)
    {
        // A null transition means no stinger, but the switch is still set and the state still
        // recorded.
        if (transition != null)
        {
            m_audioTriggerManager.TriggerAudio(transition);
        }

        Log.DebugRed("Battle Music: Transition to > " + to);
        // There is no same-state check here, so repeating a phase sets the same switch again.
        m_audioTriggerManager.TriggerMusicSwitch(m_battleMusicEvent, to);
        // Recorded after the switch, so the next Transition method picks its stinger from this
        // state.
        m_currentState = to;
    }

    private void TransitionToSnapshot(AudioMixerSnapshot to, float time)
    {
        Log.DebugRed("Battle Music: Transition Snapshot to > " + to);
        // AudioMixerSnapshot.TransitionTo blends the mixer's parameters to this snapshot over time
        // seconds.
        to.TransitionTo(time);
    }


    // Binds

    public void OnBattleStarted(Battle battle)
    {

    }

    /// <summary>
    /// Nothing in this class calls this method, and SetUpMusicStates does not bind it, so the
    /// battle code must call it directly.
    /// </summary>
    public void FinalBlow()
    {
        TransitionToFinalBlow();
    }

    public void PickPhase(Player player)
    {
        // Stored before branching, because CombatPhase and the skill handlers read it later to
        // tell whose turn it is.
        m_currentPlayer = player;

        if (player is HumanPlayer)
        {
            TransitionToPickAttackerPhase();
        }
        else
        {
            TransitionToOpponentTurn();
        }
    }

    public void BoardPhase(Player player)
    {
        // Only the human's board phase changes the music. The opponent's board phase keeps the
        // opponent turn state.
        if (player is HumanPlayer)
        {
            TransitionToBoardPhaseOne();
        }
    }

    private void OnRemainingTurnsChanged()
    {
        // Runs after every board turn the human uses, but switches only when RemainingTurnCount
        // then reads exactly 1. Counts of 0 or above 1 leave the music as it is.
        if (m_humanPlayer.RemainingTurnCount == 1)
        {
            TransitionToBoardPhaseTwo();
        }
    }

    public void CombatPhase()
    {
        // CombatPhase passes no player, so whose combat it is comes from m_currentPlayer.
        if (m_currentPlayer is HumanPlayer)
        {
            TransitionToHumanAttackPhase();
        }
        else
        {
            TransitionToOpponentAttackPhase();
        }
    }

    private void SkillPhaseStarted(Player player)
    {
        // The caster argument is not checked. The snapshot changes whenever the last picking
        // player is the human, whichever side casts, and never during the opponent's turn.
        if (m_currentPlayer is HumanPlayer)
        {
            TransitionSpellCast();
        }
        else
        {

        }
    }

    private void SkillPhaseFinished(Player player)
    {
        // Uses the same condition as SkillPhaseStarted, so the default snapshot returns under the
        // same turns.
        if (m_currentPlayer is HumanPlayer)
        {
            TransitionSpellCastEnd();
        }
        else
        {

        }
    }
}
