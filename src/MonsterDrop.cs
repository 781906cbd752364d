/*
 * Capture offer screen after a battle drop. On enable it chooses between a monster capture and an
 * artefact capture, fills the matching visuals, resets both roll buttons and sets the high-chance
 * price type. Either button sends a capture request. On success the capture type leads to the
 * artefact result, the evolution popup when shards come back, the new monster screen, or the
 * matching failure state, each reached through the window flow.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Definitions;
using MelriLor.Core;

public class MonsterDrop : MonoBehaviour {

    [SerializeField]
    private Animator m_animator;
    [SerializeField]
    private GameObjectResourceLoader m_gachaPortraitLoader;
    [SerializeField]
    private SpriteResourceLoader m_artefactLocator;
    [SerializeField]
    private UIArtefactCapture m_artefactCapture;
    [SerializeField]
    private GameObjectResourceLoader m_gachaLogoLoader;
    [SerializeField]
    private SpriteResourceLoader m_classIcon;
    [SerializeField]
    private LocalizeText m_className;
    [SerializeField]
    private Text m_monsterFlavour;
    [SerializeField]
    private LocalizeText m_captureDifficulty;

    [SerializeField]
    private UberButton m_lowChanceButton;
    [SerializeField]
    private UberButton m_highChanceButton;
    [SerializeField]
    private ButtonPricingPopulator m_highChancePricing;
    [SerializeField]
    private TutorialCaptureTrigger m_tutorialCaptureTrigger;

    private CaptureType m_captureType;

    private enum CaptureType
    {   
        Artefact,
        Monster
    }

    public void OnEnable()
    {
        var battleResults = BattleResults.Instance;
        // A capture monster takes priority, so the type is Artefact only when CaptureMonster is
        // null. Both populate calls still run, and each returns early on a null argument.
        m_captureType = (battleResults.CaptureMonster != null) ? CaptureType.Monster : CaptureType.Artefact;
        PopulateArtefact(battleResults.CaptureArtefact);
        PopulateMonster(battleResults.CaptureMonster);

        m_lowChanceButton.ButtonState = ButtonType.Normal;
        m_highChanceButton.ButtonState = ButtonType.CTA;
        switch(m_captureType)
        {
            case CaptureType.Monster:
                // Each capture type sets its own pricing key.
                m_highChancePricing.PriceType = "monster_capture";
                break;
            case CaptureType.Artefact:
                m_highChancePricing.PriceType = "artefact_capture";
                break;
        }

        m_tutorialCaptureTrigger.Show();
    }

    private void PopulateMonster(MonsterDefinition captureMonster)
    {
        if (captureMonster == null)
            return;

        MonsterDefinition monster = captureMonster;

        if (m_classIcon)
        {
            m_classIcon.Resource = monster.Payload.TierGraphics[0].ClassIcon;
        }

        if (m_className)
        {
            m_className.SetKey(monster.Description.SubtypeIdentifier);
        }

        if (m_monsterFlavour)
        {
            // The name is wrapped in a rich-text colour tag built from the element colour as RGBA
            // hex, e.g. pure red gives <color=#FF0000FF>NAME'S</color>, before it is passed to the
            // flavour string.
            string rarityColour = "<color=#" + ColorUtility.ToHtmlStringRGBA(captureMonster.Element.Colour) + ">" + captureMonster.LocalizedName + "'S</color>";
            m_monsterFlavour.text = Localization.Instance.TranslateWithParameter("R_CAPTURE_FLAVOUR", rarityColour);
        }
        m_gachaPortraitLoader.Resource = monster.Payload.GetGraphics(monster).DropPortrait;
        m_gachaLogoLoader.Resource = monster.Payload.GetGraphics(monster).MonsterLogo;

        // ElementalColouring is optional on this object, and without it the element step is
        // skipped.
        var colouring = GetComponent<ElementalColouring>();
        if (colouring)
        {
            colouring.CurrentElement = monster.Element.Identifier;
        }
    }

    private void PopulateArtefact(ArtefactDefinition captureArtefact)
    {
        if (captureArtefact == null)
            return;

        var sprite = GameManifest.Instance.Artefacts.GetSpriteResourceByIdentifier(captureArtefact.Identifier);
        m_artefactLocator.Resource = sprite;
        m_artefactCapture.Populate(captureArtefact);
    }

    public void LowChanceButtonClicked()
    {
        // While a roll is running, the pressed button shows loading and the other is inactive.
        // These states stay until a failed request restores them or the flow leaves the screen.
        m_lowChanceButton.ButtonState = ButtonType.Loading;
        m_highChanceButton.ButtonState = ButtonType.Inactive;
        StartCoroutine(RollGacha(false));
    }

    public void HighChanceButtonClicked()
    {
        // The tutorial capture prompt is hidden only for the high-chance roll.
        m_tutorialCaptureTrigger.Hide();
        m_lowChanceButton.ButtonState = ButtonType.Inactive;
        m_highChanceButton.ButtonState = ButtonType.Loading;
        StartCoroutine(RollGacha(true));
    }

    private IEnumerator RollGacha(bool isHighChance)
    {
        var request = new MM.Online.CaptureMonsterOrArtefactRequest(isHighChance);
        yield return request;

        // On a failed request the buttons return to their normal states so the roll can be retried.
        if (request.IsSuccessful)
        {
            switch(m_captureType)
            {
                case CaptureType.Artefact:
                    // Yielding the nested enumerator runs the capture step to completion inside
                    // this coroutine.
                    yield return CaptureArtefact(request);
                    break;
                case CaptureType.Monster:
                    yield return CaptureMonster(request);
                    break;
            }
        }
        else
        {
            m_lowChanceButton.ButtonState = ButtonType.Normal;
            m_highChanceButton.ButtonState = ButtonType.CTA;
        }
    }

    IEnumerator CaptureArtefact(MM.Online.CaptureMonsterOrArtefactRequest request)
	{
		if (request.CapturedArtefact != null)
        {
			Funnel.TrackNodeCaptured();
			var state = WindowFlow.Instance.Trigger("CapturedArtefact", request.CapturedArtefact); // Trigger State and pass in Artefact

			// Waiting first for the state to become active, then for it to exit, means Exit fires
			// only after the artefact screen has been shown and left.
			yield return new WaitUntil(() => WindowFlow.Instance.ActiveState == state);
			yield return new WaitUntil(() => state.StateHasExited);

			WindowFlow.Instance.Trigger("Exit");
        }
        else
        {
            WindowFlow.Instance.Trigger("CaptureArtefactFailed");
        }
    }

	IEnumerator CaptureMonster(MM.Online.CaptureMonsterOrArtefactRequest request)
	{
		if (request.CapturedMonster != null)
		{
			// When shards come back, the monster goes to the evolution popup with the shard count
			// instead of the new monster screen, and this path does not record the funnel capture.
			if (request.Shards > 0)
			{
				var evolutionContext = new MonsterEvolutionContext(request.CapturedMonster, (int)request.Shards);
				evolutionContext.AvailableInPortal = true;

				var state = WindowFlow.Instance.Trigger("MonsterEvolutionPopup", evolutionContext);
				yield return new WaitUntil(() => WindowFlow.Instance.ActiveState == state);
				yield return new WaitUntil(() => state.StateHasExited);

				// Exit is triggered only after the evolution popup has become active and then
				// exited.
				WindowFlow.Instance.Trigger("Exit");
			}
			else
			{
				Funnel.TrackNodeCaptured();
				var context = new NewMonsterContext(request.CapturedMonster);
				// The new monster screen is triggered without waiting for it to close.
				WindowFlow.Instance.Trigger("CaptureMonsterSuccessful", context);
			}
		}
		else
		{
			WindowFlow.Instance.Trigger("CaptureMonsterFailed");
		}
	}
}
