/*
 * Shows the human player's remaining board moves as pips and swaps them for the attack button when
 * the moves run out. Awake binds to the battle's first player, when it is a HumanPlayer, and to
 * its BattleFlow. While enabled, each board phase resets the pips from the full turn count and
 * each used turn redraws them from the remaining count.
 */
using UnityEngine;

public class MonsterCardMoveCounter : MonoBehaviour
{
    // Animator
    [SerializeField]
    private Animator m_animator = null;

    // GameObjects
    [SerializeField]
    private GameObject m_attackButton = null;
    [SerializeField]
    private GameObject m_moveCounter = null;
    [SerializeField]
    private GameObject[] m_moveCounts = null;

    // Battle
    private HumanPlayer m_humanPlayer;
    private BattleFlow m_battleFlow;

    private void Awake()
    {
        var battle = SceneSingleton<Battle>.Instance;
        m_humanPlayer = battle.PlayerOne as HumanPlayer;
        m_battleFlow = battle.GetComponent<BattleFlow>();
    }

    private void OnEnable()
    {
        if (m_battleFlow)
        {
            Debug.Log("Attached");
            m_battleFlow.BoardPhase += OnBoardPhase;
        }

        if (m_humanPlayer)
        {
            m_humanPlayer.BoardTurnUsed += OnRemainingTurnsChanged;
            // Draws at once so the pips are right when the component is enabled mid-battle. During
            // BoardStart with the human attacking, the remaining count is applied too.
            OnBoardPhase();
            if (m_battleFlow && m_battleFlow.CurrentState == BattleFlow.State.BoardStart && SceneSingleton<Battle>.Instance.AttackerPlayer == Player.Type.Human)
            {
                OnRemainingTurnsChanged();
            }
        }
    }

    private void OnDisable()
    {
        if (m_battleFlow)
        {
            m_battleFlow.BoardPhase -= OnBoardPhase;
        }

        if (m_humanPlayer)
        {
            m_humanPlayer.BoardTurnUsed -= OnRemainingTurnsChanged;
        }
    }

    private void OnBoardPhase()
    {
        m_moveCounter.SetActive(true);
        m_attackButton.gameObject.SetActive(false);

        UpdateMoveCounter(m_humanPlayer.Turns);
    }

    private void OnRemainingTurnsChanged()
    {
        UpdateMoveCounter(m_humanPlayer.RemainingTurnCount);
        if (m_humanPlayer.RemainingTurnCount == 0)
        {
            // At zero, the attack button replaces the pips after half a second.
            StartCoroutine(ShowAttackButton());
        }
    }

    public System.Collections.IEnumerator ShowAttackButton()
    {
        yield return new WaitForSeconds(0.5f);

        m_animator.SetBool("AttackReady", true);
        m_moveCounter.SetActive(false);
        m_attackButton.gameObject.SetActive(true);
    }

    public void OnAttackButtonPressed()
    {
        m_animator.SetBool("AttackReady", false);
    }

    private void UpdateMoveCounter(int remainingTurnCount)
    {
        for (int i = 0; i < m_moveCounts.Length; ++i)
        {
            // Pips fill from index zero. With 5 pips and 2 turns left, indices 0 to 2 are shown; a
            // turn count above the pip count shows none.
            bool active = i < (m_moveCounts.Length - remainingTurnCount);
            m_moveCounts[i].SetActive(active);
        }
    }
}
