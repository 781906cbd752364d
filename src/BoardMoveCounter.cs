/*
 * Passes the human player's remaining turn count to the Animator's RemainingTurns integer each
 * time a board turn is used; it subscribes in Awake only when a player is assigned.
 */
using UnityEngine;

public class BoardMoveCounter : MonoBehaviour 
{
    [SerializeField]
    private Animator m_animator;
    [SerializeField]
    private Board m_board;
    [SerializeField]
    private BattleFlow m_battleFlow;
    [SerializeField]
    private HumanPlayer m_humanPlayer;

    void Awake()
    {
        if (m_humanPlayer)
        {
            m_humanPlayer.BoardTurnUsed += OnRemainingTurnsChanged;
        }
    }

    void OnRemainingTurnsChanged()
    {
        m_animator.SetInteger("RemainingTurns", m_humanPlayer.RemainingTurnCount);
    }
}
