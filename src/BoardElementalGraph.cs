/*
 * Animates the elemental chart beside the board: shown at the pick phase, hidden at the board
 * phase, and when the opponent activates a monster one element on it is lit by a fixed pairing.
 */
using UnityEngine;

public class BoardElementalGraph : MonoBehaviour 
{
    [SerializeField]
    private Animator m_animator;
    [SerializeField]
    private BattleFlow m_battleFlow;
    [SerializeField]
    private Battle m_battle;

	private void OnEnable()
    {
        m_battleFlow.PickPhase += OnPickPhase;
        m_battleFlow.BoardPhase += OnBoardPhase;
        m_battle.MonsterActivated += OnMonsterActivated;
    }

    private void OnDisable()
    {
        // Guarded so references that are already destroyed are skipped.
        if (m_battleFlow)
        {
            m_battleFlow.PickPhase -= OnPickPhase;
            m_battleFlow.BoardPhase -= OnBoardPhase;
        }


        if (m_battle)
        {
            m_battle.MonsterActivated -= OnMonsterActivated;
        }
        
    }

    private void OnPickPhase()
    {
        m_animator.SetBool("ElementalChartVisible", true);
    }

    private void OnMonsterActivated(Player.Type player, Monster previous, Monster monster)
    {
        // Only opponent activations light the chart; human activations are ignored.
        if (player == Player.Type.Opponent)
        {
            // Fire lights Water, Water lights Earth, Earth lights Fire, and Light and Dark light
            // each other; any other element lights nothing.
            var element = monster.Element.Identifier;
            if (element == Element.Type.Fire)
            {
                TriggerElement(Element.Type.Water);
            }
            else if (element == Element.Type.Water)
            {
                TriggerElement(Element.Type.Earth);
            }
            else if (element == Element.Type.Earth)
            {
                TriggerElement(Element.Type.Fire);
            }
            else if (element == Element.Type.Light)
            {
                TriggerElement(Element.Type.Dark);
            }
            else if (element == Element.Type.Dark)
            {
                TriggerElement(Element.Type.Light);
            }
        }
    }

    private void TriggerElement(Element.Type element)
    {
        // Each element has its own colour-named Animator trigger; an element outside these five
        // sets none.
        switch(element)
        {
            case Element.Type.Fire:
                m_animator.SetTrigger("RedOn");
                break;
            case Element.Type.Water:
                m_animator.SetTrigger("BlueOn");
                break;
            case Element.Type.Earth:
                m_animator.SetTrigger("GreenOn");
                break;
            case Element.Type.Light:
                m_animator.SetTrigger("YellowOn");
                break;
            case Element.Type.Dark:
                m_animator.SetTrigger("PurpleOn");
                break;
        }
    }

    private void OnBoardPhase()
    {
        m_animator.SetBool("ElementalChartVisible", false);
    }
}
