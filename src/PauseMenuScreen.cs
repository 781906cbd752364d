/*
 * Pause overlay for battles. Enabling it freezes game time through a time-scale handle that is
 * released on disable, and it shows a title chosen by battle type. It also binds the sound toggles
 * and sliders to AudioManager. The toggles are inverted, so on means muted, and m_updating makes
 * the UI callbacks return early while the controls are set from code.
 */
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class PauseMenuScreen : MonoBehaviour
{
    [SerializeField] private Text m_title;
    [SerializeField] private Animator m_animator;
    [SerializeField] private UberButton m_retreat;
    [SerializeField] private UberButton m_play;

    [Header("Sound")]
    [SerializeField] private Slider m_SFXSlider;
    [SerializeField] private Slider m_MusicSlider;
    [SerializeField] private Toggle m_SFXToggle;
    [SerializeField] private Toggle m_MusicToggle;
    [SerializeField] private GameObject m_fpsDisplay;
    [SerializeField] private GameObject m_debugButtonNode;

    private bool m_updating;

    /// <summary>
    /// Handle returned by ApplyTimeScale(0); passing it to RemoveTimeScale removes this pause's
    /// scale.
    /// </summary>
    private int m_pauseTimeScaleHandle;

    private void Awake()
    {
        Populate();
    }

    private void OnEnable()
    {
        m_pauseTimeScaleHandle = TimeScaleManager.ApplyTimeScale(0.0f);
        // Runs again on every enable, because Awake's Populate runs only once.
        UpdateTitle();

        bool debugVisible = false;
        m_fpsDisplay.SetActive(debugVisible);
        m_debugButtonNode.SetActive(debugVisible);
    }

    private void OnDisable()
    {
        TimeScaleManager.RemoveTimeScale(m_pauseTimeScaleHandle);
    }

    private void UpdateTitle()
    {
        BattleContext battleContext = Singleton<BattleContext>.Instance;
        BattleType battleType = battleContext.BattleType;

        if (battleType == BattleType.Wild)
        {
            // Wave 2 of 5, for example, passes 2 and 5 as the text parameters.
            m_title.SetText("WAVE_NUMBER", battleContext.WaveNumber, battleContext.TotalWaves);
        }
        else if (battleType == BattleType.Vault)
        {
            m_title.SetText("ALLIANCE_RAID");
        }
        else
        {
            // Any other battle type hides the title object.
            m_title.gameObject.SetActive(false);
        }
    }

    private void Populate()
    {
        UpdateSoundUI();
        UpdateTitle();
        m_retreat.gameObject.SetActive(NUF.RetreatEnabled());
    }

    public void UpdateSoundUI()
    {
        // In Unity UI, setting isOn or a slider value from code fires onValueChanged, which would
        // call the handlers below and write values back. The flag makes those handlers return
        // early.
        m_updating = true;
        m_SFXToggle.isOn = !Singleton<AudioManager>.Instance.AudioEnabled;
        m_SFXSlider.interactable = Singleton<AudioManager>.Instance.AudioEnabled;
        m_SFXSlider.normalizedValue = Singleton<AudioManager>.Instance.AudioLevel;

        m_MusicToggle.isOn = !Singleton<AudioManager>.Instance.MusicEnabled;
        m_MusicSlider.interactable = Singleton<AudioManager>.Instance.MusicEnabled;
        m_MusicSlider.normalizedValue = Singleton<AudioManager>.Instance.MusicLevel;
        m_updating = false;
    }

    public void OnSFXClicked()
    {
        if (m_updating)
        {
            return;
        }

        Singleton<AudioManager>.Instance.AudioEnabled = !m_SFXToggle.isOn;
        // The slider is locked while muted, and its value is reread from the manager.
        m_SFXSlider.interactable = !m_SFXToggle.isOn;
        m_SFXSlider.normalizedValue = Singleton<AudioManager>.Instance.AudioLevel;
    }

    public void OnMusicClicked()
    {
        if (m_updating)
        {
            return;
        }

        Singleton<AudioManager>.Instance.MusicEnabled = !m_MusicToggle.isOn;
        m_MusicSlider.interactable = !m_MusicToggle.isOn;
        m_MusicSlider.normalizedValue = Singleton<AudioManager>.Instance.MusicLevel;
    }

    public void OnSFXSliderChanged()
    {
        if (m_updating)
        {
            return;
        }
        Singleton<AudioManager>.Instance.AudioLevel = m_SFXSlider.normalizedValue;
    }

    public void OnMusicSliderChanged()
    {
        if (m_updating)
        {
            return;
        }
        Singleton<AudioManager>.Instance.MusicLevel = m_MusicSlider.normalizedValue;
    }

    public void OnRetreatClicked()
    {
        // Buttons are set first, so the player sees loading and cannot resume while Retreat runs.
        m_retreat.ButtonState = ButtonType.Loading;
        m_play.ButtonState = ButtonType.Inactive;

        SceneSingleton<Battle>.Instance.Retreat();
    }
}
