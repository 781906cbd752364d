/*
 * Plays a pulse on the board backing each time a match finishes while the human player still has
 * turns left; the Board and Battle singletons must exist when it is enabled.
 */
using UnityEngine;

public class BoardBackingPulse : SceneSingleton<BoardBackingPulse> 
{
    private MatchingState m_matchingState;
    private HumanPlayer m_humanPlayer;
    private const string m_pulse = "Pulse";
    [SerializeField]
    private Animator m_boardBackingPulseAnim;

    private void OnEnable()
    {
        m_matchingState = SceneSingleton<Board>.Instance.Matching;

        var flow = SceneSingleton<Battle>.Instance.GetComponent<BattleFlow>();
        m_humanPlayer = flow.Human;
        m_matchingState.MatchFinished += OnBoardMatched;
    }

    private void OnDisable()
    {
        m_matchingState.MatchFinished -= OnBoardMatched;
    }

    private void OnBoardMatched(int gemCount)
    {
        // No pulse when BattleFlow supplied no human player.
        if (m_humanPlayer == null)
        {
            return;
        }

        if (m_humanPlayer.RemainingTurnCount > 0)
        {
            PulseBoard();
        }
    }

    public void PulseBoard()
    {
        m_boardBackingPulseAnim.SetTrigger(m_pulse);
    }
}
