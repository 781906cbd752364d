/*
 * Exposes Show and Hide for the capture hint. Show displays m_capture1 in the second battle or
 * m_capture2 in the third, on m_object. Hide closes whatever hint the view is showing.
 */
using UnityEngine;

public class TutorialCaptureTrigger : MonoBehaviour
{
    [SerializeField] TutorialStep m_capture1;
    [SerializeField] TutorialStep m_capture2;
    [SerializeField] TutorialObject m_object;

    public void Show()
    {
        if (NUF.SecondBattle())
        {
            TutorialManager.ExecuteStep(m_capture1, m_object);
        }

        if (NUF.ThirdBattle())
        {
            TutorialManager.ExecuteStep(m_capture2, m_object);
        }
    }

    public void Hide()
    {
        SceneSingleton<TutorialView>.Instance.Finish();
    }
}
