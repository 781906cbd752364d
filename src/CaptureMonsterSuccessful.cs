/*
 * Window shown after a monster is captured or summoned. Show fills the portrait, plays the monster
 * voice and a success stinger, and builds the title and text. It then hands its camera to the
 * window manager, recolours the background and starts the entry animation. The back button leaves
 * through Exit or falls back to ExitToMap, and the share button forwards the stored monster.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown through IShowable with a NewMonsterContext; context.Monster may be null when
/// building the text and colours below.
/// </summary>
public class CaptureMonsterSuccessful : WindowScene, IShowable<NewMonsterContext>
{
	[SerializeField]
	private Camera m_Camera;
	[SerializeField]
    private CapturedMonsterPortrait m_monsterPortrait;
    [SerializeField]
    private CapturedMonsterBackground m_background;
	[SerializeField]
	private LocalizeText m_titleText;
	[SerializeField]
	private UnityEngine.UI.Text m_gachaText;
	[SerializeField]
	private GameObject m_shareButton;
    [SerializeField]
    private GameObject m_saveRecordingButton;

    private NewMonsterContext m_context;

	public void Show(NewMonsterContext context)
	{
        m_context = context;
        var inGacha = false;
        // inGacha is fixed at false here, so the share button is always shown and the
        // save-recording button is always hidden.
        m_shareButton.SetActive(!inGacha);
        m_saveRecordingButton.SetActive(inGacha);
       
        if (context.Monster != null)
        {
            m_monsterPortrait.Populate(context.Monster);          
            AudioMonsterVoiceManager.Instance.PlayerMonsterVoice(context.Monster, 100);
        	}

		SceneSingleton<AudioTriggerManager>.Instance.TriggerAudio(AudioTriggerIDs.Instance.MonsterCapture.SuccessStinger);

		string title = "CAPTURE_TITLE";
		// Summoned monsters get the gacha success text and captured ones get the capture success
		// text, with the same parameter in both cases.
		string capturedText = (context.Summoned ? "GACHA_SUCCESS" : "CAPTURE_SUCCESS");

		m_titleText.SetKey(title);
		m_gachaText.text = Localization.Instance.TranslateWithParameter(capturedText, context.Monster != null ? context.Monster.LocalizedNameWithColour : string.Empty);

		WindowManager.Instance.Camera = m_Camera;

        if (m_background && context.Monster != null)
        {
            m_background.ApplyColours(context.Monster);
        }

		Animator.SetTrigger("MonsterEnter");
    }

    public void BackButtonClicked()
    {
        if (WindowFlow.ActiveState.Name == "PortalCaptureMonsterSuccessful")
        {
            BootLoader.Instance.Loading(false);
        }

        // When the Exit trigger yields no state, ExitToMap is triggered instead.
        if (TriggerAndGetState("Exit") == null)
            Trigger("ExitToMap");
    }

    public void OnShareButtonClicked()
    {
        Trigger("ShareScreenshot", m_context.Monster);
    }
}
