/*
 * In the second battle, points at a monster card whenever the human player's pick phase begins. It
 * uses m_stepSelectKidTut the first time and m_stepSelectHain on every later pick phase. Picking a
 * monster closes the hint.
 */
using UnityEngine;

public class TutorialSelectAttackerTrigger : MonoBehaviour
{
    [SerializeField] HumanPlayer m_player = null;
    [SerializeField] BattleFlow m_flow = null;
    [SerializeField] TutorialStepSelectAttacker m_stepSelectKidTut = null;
    [SerializeField] TutorialStepSelectAttacker m_stepSelectHain = null;
    [SerializeField] Transform m_container = null;

    bool m_kidTutSelected;

    void OnEnable()
    {
        if (NUF.SecondBattle())
        {
            m_flow.PlayerPickPhase += OnPlayerPickPhase;
            m_flow.MonsterPicked += OnMonsterPicked;
        }
    }

    void OnDisable()
    {
        m_flow.PlayerPickPhase -= OnPlayerPickPhase;
        m_flow.MonsterPicked -= OnMonsterPicked;
    }

    void OnPlayerPickPhase(Player player)
    {
        // Pick phases of players who are not human are ignored.
        if (player.PlayerType == Player.Type.Human && NUF.SecondBattle())
        {
            if (!m_kidTutSelected)
            {
              TutorialManager.ExecuteStep(m_container, m_stepSelectKidTut);
              // This flag is never reset, so the first step is shown only once per component.
              m_kidTutSelected = true;
            }
            else
            {
              TutorialManager.ExecuteStep(m_container, m_stepSelectHain);
            }
        }
    }

    void OnMonsterPicked(Player player)
    {
        SceneSingleton<TutorialView>.Instance.Finish();
    }
}
