/*
 * Failed capture screen for a monster or an artefact. On enable it fills whichever of the battle's
 * capture artefact and capture monster are set. It runs a tutorial step when the sixth-battle
 * check passes, and shows the portal button only when the shortcut is enabled. Both buttons leave
 * through the Exit trigger, and the portal one first opens the Gacha window.
 */
using UnityEngine;
using Definitions;
using UnityEngine.UI;

public class CaptureMonsterFailed : MonoBehaviour {

    [SerializeField]
    private Text m_flavour;
    [SerializeField]
    private Text m_artefactFlavour;

    [SerializeField]
    private GameObjectResourceLoader m_gachaPortraitLoader;
    [SerializeField]
    private SpriteResourceLoader m_artefactLocator;

    [SerializeField]
    private GameObject m_portalButton;
    [SerializeField]
    private ElementalColouring m_colouring;

    private GameObjectResource m_gachaPortait;

    [SerializeField, Header("NUF")]
    private TutorialStep m_failedCapture;

    public void OnEnable()
    {
        var battleResults = BattleResults.Instance;

        // The artefact is filled first, so when both are set the monster's element replaces the
        // Water colouring that the artefact path applies.
        PopulateFailedArtefact(battleResults.CaptureArtefact);
        PopulateFailedMonster(battleResults.CaptureMonster);

        if (NUF.SixthBattle())
        {
            TutorialManager.ExecuteStep(m_failedCapture);
        }

        m_portalButton.SetActive(NUF.PortalShortcutEnabled());
    }

    public void PopulateFailedMonster(MonsterDefinition monster)
    {
        if (monster == null) { return; }

        if (m_flavour)
        {
            // The monster's coloured localized name is the parameter of the failure flavour
            // string.
            m_flavour.text = Localization.Instance.TranslateWithParameter("R_FAIL_FLAVOUR", monster.LocalizedNameWithColour);
        }

        m_gachaPortraitLoader.Resource = monster.Payload.GetGraphics(monster).GachaPortrait;
        m_colouring.CurrentElement = monster.Element.Identifier;
    }


    public void PopulateFailedArtefact(ArtefactDefinition artefact)
    {
        if (artefact == null)
            return;

        if (m_artefactFlavour)
        {
            // The artefact identifier is translated before it is inserted as the parameter.
            m_artefactFlavour.text = Localization.Instance.TranslateWithParameter("R_ART_FAIL_FLAVOUR", Localization.Instance.Translate(artefact.Identifier));
        }

        var sprite = GameManifest.Instance.Artefacts.GetSpriteResourceByIdentifier(artefact.Identifier);
        m_artefactLocator.Resource = sprite;

        m_colouring.CurrentElement = Element.Type.Water;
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
