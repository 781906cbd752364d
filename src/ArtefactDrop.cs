/*
 * Artefact capture offer screen. On enable it fills the portrait, name and description from the
 * battle's capture artefact, but only when one is set. Both buttons start the same capture roll
 * and differ only in the chance flag passed to the request. The roll's result picks the next
 * window-flow state, and a captured artefact is stored on the shared battle results before that
 * state is triggered.
 */
using UnityEngine;
using System.Collections;

public class ArtefactDrop : MonoBehaviour {

    [SerializeField]
    private Animator m_animator;
    [SerializeField]
    private GameObjectResourceLoader m_artefactPortraitLoader;
    [SerializeField]
    private LocalizeText m_artefactName;
    [SerializeField]
    private LocalizeText m_artefactRarity;
    [SerializeField]
    private LocalizeText m_artefactDescription;

    public void OnEnable()
    {
        var battleResults = BattleResults.Instance;
        if (battleResults.CaptureArtefact != null)
        {
            var artefact = battleResults.CaptureArtefact;
            m_artefactPortraitLoader.Resource = GameManifest.Instance.Artefacts.GetResourceByIdentifier(artefact.Identifier);
            m_artefactName.SetKey(battleResults.CaptureArtefact.Identifier);
            // The description key is the passive skill's localization id with "_DESC" appended,
            // e.g. id X reads key "X_DESC".
            m_artefactDescription.SetKey(battleResults.CaptureArtefact.PassiveSkillDefinition.LocalizationId + "_DESC");
        }
    }

    public void LowChanceButtonClicked()
    {
        StartCoroutine(RollGacha(false));
    }

    public void HighChanceButtonClicked()
    {
        StartCoroutine(RollGacha(true));
    }

    private IEnumerator RollGacha(bool isHighChance)
    {
        var request = new MM.Online.CaptureMonsterOrArtefactRequest(isHighChance);
        yield return request;

        // A null captured artefact means the capture failed. A non-null one is written to
        // BattleResults before the appear state is triggered, so that state can read it.
        if (request.CapturedArtefact != null)
        {
            BattleResults.Instance.CapturedArtefact = request.CapturedArtefact;
            WindowFlow.Instance.Trigger("CapturedArtefactAppear");
        }
        else
        {
            WindowFlow.Instance.Trigger("CaptureArtefactFailed");
        }

    }
}
