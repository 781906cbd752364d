/*
 * Runs a battle's endless turn loop as a coroutine and tells subscribers about each phase through
 * public Action fields. When Battle raises BattleStarted, a starting side is chosen and
 * BattleSequencer repeats the next-turn, pick, board and end-turn steps until BattleReset stops
 * this component's coroutines. Each phase drains a shared CoroutineQueue of jobs that other code
 * adds through EnqueueFirst and EnqueueLast, and the board stays locked while that queue runs.
 * m_currentPlayer is flipped at the start of every turn. It decides which turn-end action fires
 * and which action the Attach methods choose.
 */
using MM.Util;
using MelriLor.Core;
using System;
using System.Collections;
using UnityEngine;

public class BattleFlow : MonoBehaviour {

	public enum State {
		None,
		PickStart,
		PickEnd,
		BoardStart,
		BoardEnd,
		TargetStart,
		TargetEnd,
		CombatStart,
		CombatEnd,
		AdversaryTurnEnd,
	};
	[SerializeField]
	private State				m_currentState		= State.None;
	[SerializeField]
	private HumanPlayer			m_human				= null;
	[SerializeField]
	private Opponent			m_opponent			= null;
	[SerializeField]
	private Player[]            m_players           = new Player[2];
	[SerializeField]
	private Combat				m_combat			= null;
	[SerializeField]
	private Battle				m_battle			= null;

	[HideInInspector]
	private bool                m_finishBoardPhase  = false;

	//used for the tutorial to flag the player turn text adter the enemy attack is resolved
	[SerializeField]
	private TutorialStep		m_stepAfterEnemyAttack;
	public HumanPlayer Human { get { return m_human; } }

	public State CurrentState { get { return m_currentState; } }

	// Treat these like events. A subscriber gets notified that the BattleFlow
	// just switched to that state. Writing an actual event is tricky because we'd need
	// a different event for each batch of listeners. For example, PickPhase is a "starting-to-pick"
	// event, while HumanTurnEnded is an "I've ended my turn event".
	public Action PickPhase = delegate { };
	public Action<Player> PlayerPickPhase = delegate { };

	public Action BoardPhase = delegate { };
	public Action<Player> PlayerBoardPhase = delegate { };

	public Action<Player> MonsterPicked = delegate { };

	public Action TargetPhase = delegate { };

	public Action CombatPhase = delegate { };
	public Action<Player> PlayerCombatPhase = delegate { };

	public Action PickPhaseEnded = delegate { };
	public Action BoardPhaseEnded = delegate { };
	public Action TargetPhaseEnded = delegate { };
	public Action CombatPhaseEnded = delegate { };

	public Action<Player> PlayerCombatPhaseEnded = delegate { };

	public Action HumanTurnEnded = delegate { };
	public Action OpponentTurnEnded = delegate { };

	Player                      m_currentPlayer     = null;
	/// <summary>
	/// Queued jobs run only when a phase drains this queue, either in ProcessQueue or alongside the
	/// player's board phase.
	/// </summary>
	CoroutineQueue              m_queue             = new CoroutineQueue();

	public void EnqueueLast(IEnumerator job) {
		Debug.Log("Queued Job Last");
		m_queue.AddLast(job);
	}

	public void EnqueueFirst(IEnumerator job) {
		Debug.Log("Queued Job First");
		m_queue.AddFirst(job);
	}

	void OnEnable() {
		m_battle.BattleStarted += OnBattleStarted;
		m_battle.BattleReset += OnBattleReset;
	}

	void OnDisable() {
		m_battle.BattleStarted -= OnBattleStarted;
		m_battle.BattleReset -= OnBattleReset;
	}

	private void OnBattleStarted( Battle battle ) {
		Debug.Log( "AI MODE: " + battle.BattleContext.Difficulty );
		// The side stored here does not act first, because NextTurnCoroutine flips it before the
		// pick phase. A Vault battle stores the human, so the opponent takes the first turn. Any
		// other battle type stores the opponent, so the human starts.
		m_currentPlayer = ( battle.BattleContext.BattleType == BattleType.Vault ) ? m_human : (Player)m_opponent;
		StartCoroutine(BattleSequencer());
	}

	private void OnBattleReset( Battle battle ) {
		StopAllCoroutines();
	}

	public IEnumerator ProcessQueue()
	{
		Board board = SceneSingleton<Board>.Instance;
		// The lock is pushed before the queue runs and popped after it completes, so the board
		// stays locked while the queued jobs play out.
		board.PushLock();
		yield return m_queue.ProcessQueue();
		board.PopLock();
	}

	IEnumerator BattleSequencer() {
		for (;;) {
			yield return NextTurnCoroutine(m_currentPlayer);
			yield return PickPhaseCoroutine(m_currentPlayer);
			yield return BoardPhaseCoroutine(m_currentPlayer);
			yield return EndTurnPhaseCoroutine(m_currentPlayer);
		}
	}

	IEnumerator NextTurnCoroutine(Player player) {
		MM.Log.Info($"NextTurnCoroutine {player}");
		m_battle.NextTurn();
		yield return new WaitForSeconds( 0.1f );
		// The swap happens after NextTurn and the short wait. The pick, board and end-turn steps
		// then receive the new side, and Battle is told it is now attacking.
		m_currentPlayer = (player == m_human) ? (Player)m_opponent : (Player)m_human;
		m_battle.AttackerPlayer = m_currentPlayer.PlayerType;
	}

	IEnumerator PickPhaseCoroutine(Player player) {
		MM.Log.DebugYellow($"PickPhaseCoroutine {player}");

		yield return ProcessQueue();

		m_currentState = State.PickStart;
		PickPhase();
		PlayerPickPhase( player );
		yield return player.PickPhase();

		MonsterPicked( player );
	}

	IEnumerator BoardPhaseCoroutine(Player player) {
		yield return ProcessQueue();

		Board board = SceneSingleton<Board>.Instance;

		m_currentState = State.BoardStart;
		BoardPhase();
		PlayerBoardPhase( player );

		// The queue runner and the player's board actions run side by side, so jobs queued while
		// the player acts are played during the board phase.
		CoroutineQueue.ProcessQueueUntil queueRunner = new CoroutineQueue.ProcessQueueUntil( m_queue );
		Coroutine queueRequest = StartCoroutine( queueRunner );
		Coroutine boardRequest = StartCoroutine( player.BoardPhase() );

		// Wait for player actions to stop
		yield return boardRequest;

		// Once the player's board phase returns, the runner's Stop flag is set. The coroutine then
		// waits for the runner to return, so it has finished before BoardPhaseEnded fires and
		// combat begins.
		queueRunner.Stop = true;
		yield return queueRequest;

		BoardPhaseEnded();

		m_currentState = State.CombatStart;
		CombatPhase();
		PlayerCombatPhase( player );

		yield return player.AttackPhase();

		PlayerCombatPhaseEnded( player );

		yield return ProcessQueue();
	}

	IEnumerator EndTurnPhaseCoroutine(Player player) {
		MM.Log.Info($"EndTurnPhaseCoroutine {player}");

		if (m_currentPlayer == m_human) {
			HumanTurnEnded();
		} else {
			// When NUF.SecondBattle() is true, the step runs on the first opponent turn end.
			// OpponentTurnEnded is held back until the tutorial view stops showing, and the
			// Executed flag keeps later turns from repeating the step.
			if (NUF.SecondBattle() && !m_stepAfterEnemyAttack.Executed)
			{
				TutorialManager.ExecuteStep(m_stepAfterEnemyAttack);
				m_stepAfterEnemyAttack.Executed = true;
				yield return new WaitUntil(() => !SceneSingleton<TutorialView>.Instance.Viewing);
			}

			OpponentTurnEnded();
		}

		yield return player.EndTurnPhase();

		yield return ProcessQueue();
	}

	/// <summary>
	/// The callback stays subscribed to that side's turn-end action, so it fires again on every
	/// later end of that side's turn until DetachFromPlayerTurn removes it.
	/// </summary>
	public void AttachCurrentPlayerTurn( Action callback ) {
		MM.Log.Info("m_currentPlayer: {0}", m_currentPlayer);
		if ( m_currentPlayer == m_human ) {
			HumanTurnEnded += callback;
		} else {
			OpponentTurnEnded += callback;
		}
	}

	/// <summary>
	/// Attaches to the action of the phase that has started; other states attach nothing.
	/// </summary>
	public void AttachCurrentPhase( Action callback ) {
		switch ( CurrentState ) {
		case State.PickStart:
			PickPhase += callback;
			break;
		case State.BoardStart:
			BoardPhase += callback;
			break;
		case State.TargetStart:
			TargetPhase += callback;
			break;
		case State.CombatStart:
			CombatPhase += callback;
			break;
		}
	}

	public void AttachPhase( Action callback, State phase ) {
		MM.Log.Info("AttachPhase: {0}", phase);
		switch ( phase ) {
		case State.PickStart:
			PickPhase += callback;
			break;
		case State.PickEnd:
			PickPhaseEnded += callback;
			break;
		case State.BoardStart:
			BoardPhase += callback;
			break;
		case State.BoardEnd:
			BoardPhaseEnded += callback;
			break;
		case State.TargetStart:
			TargetPhase += callback;
			break;
		case State.TargetEnd:
			TargetPhaseEnded += callback;
			break;
		case State.CombatStart:
			CombatPhase += callback;
			break;
		case State.CombatEnd:
			CombatPhaseEnded += callback;
			break;
		// Picks the turn-end action of the side that is not acting now. During the human's turn
		// the callback waits for the opponent's turn to end, and the reverse during the opponent's
		// turn.
		case State.AdversaryTurnEnd:
			if ( m_currentPlayer == m_human ) {
				OpponentTurnEnded += callback;
			} else {
				HumanTurnEnded += callback;
			}
			break;
		}
	}

	/// <summary>
	/// Removes the callback from the eight parameterless phase actions. Removing a callback that
	/// was never added does nothing. The Player-typed actions and the two turn-end actions are left
	/// untouched.
	/// </summary>
	public void DetachFromPhase( Action callback ) {
		PickPhase -= callback;
		BoardPhase -= callback;
		TargetPhase -= callback;
		CombatPhase -= callback;

		PickPhaseEnded -= callback;
		BoardPhaseEnded -= callback;
		TargetPhaseEnded -= callback;
		CombatPhaseEnded -= callback;
	}

	/// <summary>
	/// Needed after AttachCurrentPlayerTurn, or after AttachPhase with AdversaryTurnEnd, because
	/// DetachFromPhase does not touch these two actions.
	/// </summary>
	public void DetachFromPlayerTurn( Action callback ) {
		HumanTurnEnded -= callback;
		OpponentTurnEnded -= callback;
	}
}
