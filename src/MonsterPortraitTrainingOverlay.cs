/*
 * Sets the training countdown from the parent portrait's monster when the overlay is enabled, and
 * forwards the info button to that portrait.
 */
using UnityEngine;

public class MonsterPortraitTrainingOverlay : MonoBehaviour
{
    private MonsterPortrait m_context;

    public UITrainingTimer Timer;

    public void OnEnable()
    {
        m_context = GetComponentInParent<MonsterPortrait>();

        // With no parent portrait or no monster, the timer keeps its previous end date.
        if (m_context != null && m_context.Monster != null)
        {
            Timer.SetEndDate(m_context.Monster.TrainingFinishTime);
        }

    }

    public void OnDisable()
    {

    }

    public void OnInfoClicked()
    {
        m_context.InformationClicked(m_context);
    }
}
