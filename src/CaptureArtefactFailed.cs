/*
 * Failed artefact capture screen. Both of its buttons leave through the window flow's Exit
 * trigger, and the portal button first opens the Gacha window.
 */
using UnityEngine;
using Definitions;

public class CaptureArtefactFailed : MonoBehaviour {

    [SerializeField]
    private GameObjectResourceLoader m_artefactPortraitLoader;

    private void OnEnable()
    {
        var battleResults = BattleResults.Instance;


        if (battleResults.CaptureArtefact != null)
        {
        }

    }

    public void GoToPortalButtonClicked()
    {
        WindowManager.Show("Gacha");
        WindowFlow.Instance.Trigger("Exit");
    }

    public void NextButtonClicked()
    {
        WindowFlow.Instance.Trigger("Exit");
    }

}
