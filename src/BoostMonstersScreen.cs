/*
 * Runs the team boost step of monster selection, where the player pays to raise Context.BoostLevel
 * one step at a time up to 4. OnEnable puts the context into Boost state at level 0, swaps the
 * Next button for its CTP variant, wires the boost button and may start a tutorial step. OnDisable
 * restores the Next button and releases any lock. Each click sends a SpendStatBoostPotion request
 * for the next level; on success the context is raised and monster editing is locked through the
 * static MonstersBoostLock event. RefreshBoostButton redraws the price, button state and slider
 * after every attempt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MM.Online;
using MM.Online.Requests;
using MelriLor.Core;
using Definitions;

public class BoostMonstersScreen : MonoBehaviour
{
    public MonsterSelectContext Context;

    public Button NextButton;
    public Button NextButtonCTP;

    [SerializeField]
    private Text m_nextButtonText;
    /// <summary>
    /// Label text of the Next button, saved on enable and written back on disable.
    /// </summary>
    private string m_previousText;

    [SerializeField]
    private UberButton m_backButton;
    [SerializeField]
    private UberButton m_boostStatsButton;
    [SerializeField]
    private Text m_boostStatsButtonText;
    [SerializeField]
    private ButtonPricingPopulator m_boostPricing;
    [SerializeField]
    private Slider m_boostSlider;
    [SerializeField]
    private TotalCurrencyPopulator m_totalCurrencyPopulator;
    [SerializeField]
    private GameObject m_screenRecorderToggle;

    [SerializeField]
    private List<GameObject> m_boostSliderEnabledValues;
    [SerializeField]
    private List<GameObject> m_boostSliderDisabledValues;

    [Header("NUF")]
    public TutorialStep m_stepBoostButton;
    public TutorialObject m_ownerBoostButton;

    /// <summary>
    /// True once a boost has succeeded, so OnDisable knows to broadcast the unlock.
    /// </summary>
    private bool m_boostUILock;

    /// <summary>
    /// Starts as an empty handler so it can be invoked even with no subscribers.
    /// </summary>
    public static System.Action<bool> MonstersBoostLock = (bool a) => { };

    private void OnEnable()
    {
        Context.CurrentState = MonsterSelectContext.State.Boost;
        Context.BoostLevel = 0;
        m_boostUILock = false;
        Context.UpdateSlots();

        NextButton.gameObject.SetActive(false);
        if (NextButtonCTP)
        {
            NextButtonCTP.gameObject.SetActive(true);
            m_previousText = m_nextButtonText.GetText();
        }

        m_boostStatsButton.Button.onClick.AddListener(OnBoostClicked);
        RefreshBoostButton();

        // The tutorial step runs only on the tenth battle, only if not yet executed, and only when
        // the player can afford the boost.
        if (NUF.TenthBattle() && !m_stepBoostButton.Executed && m_boostPricing.CanAfford)
            TutorialManager.ExecuteStep(m_stepBoostButton, m_ownerBoostButton);

        // The screen recorder toggle appears only when ReplayKit reports that recording is
        // available.
        bool recordingSupported = PlatformServices.Instance.ScreenRecorder.Recorder.ReplayKitEnabled();
        m_screenRecorderToggle.SetActive(recordingSupported);
    }

    private void OnDisable()
    {
        NextButton.gameObject.SetActive(true);
        if (NextButtonCTP)
        {
            NextButtonCTP.gameObject.SetActive(false);
            m_nextButtonText.SetText(m_previousText);
        }

        if (m_boostUILock)
            LockMonsterEditing(false);

        m_screenRecorderToggle.SetActive(false);
    }

    private void RefreshBoostButton()
    {
        string currency = string.Empty;
        string pricingKey = string.Empty;
        int pricingFactor = 1;

        // Fills the pricing key, currency and quantity through the ref parameters. The key then
        // selects the definition for the currency total shown on screen.
        MonsterBoost.GetRequiredBoostPricing(ref pricingKey, ref currency, ref pricingFactor);

        var definition = PricingDatabase.Instance.GetDefinition(pricingKey);
        m_totalCurrencyPopulator.UpdateTotalCurrency(definition);

        // Level 4 is the cap: the button goes inactive, the price is hidden and the label reads
        // BOOST_MAX.
        if (Context.BoostLevel >= 4)
        {
            m_boostPricing.PriceType = "None";
            m_boostStatsButton.ButtonState = ButtonType.Inactive;
            m_boostPricing.gameObject.SetActive(false);

            if (m_boostStatsButtonText)
                m_boostStatsButtonText.SetText("BOOST_MAX");
        }
        else
        {
            m_boostStatsButton.ButtonState = ButtonType.CTA;
            m_boostPricing.PriceType = currency;
            m_boostPricing.PriceQuantity = pricingFactor;
            // A pricing factor of 0 or below hides the price display.
            m_boostPricing.gameObject.SetActive(pricingFactor > 0);

            if (m_boostStatsButtonText)
                m_boostStatsButtonText.SetText("BOOST_TEAM_STATS");
        }

        // The slider has five marks, for levels 0 to 4. Only the mark equal to BoostLevel shows
        // its enabled object, so both lists need at least five entries.
        for (int v = 0; v < 5; v++)
        {
            if (Context.BoostLevel == v)
            {
                m_boostSliderDisabledValues[v].SetActive(false);
                m_boostSliderEnabledValues[v].SetActive(true);
            }
            else
            {
                m_boostSliderDisabledValues[v].SetActive(true);
                m_boostSliderEnabledValues[v].SetActive(false);
            }
        }

        m_boostSlider.value = Context.BoostLevel;
    }

    private void OnBoostClicked()
    {
        // The button is made inactive at once, so repeated taps are ignored until
        // RefreshBoostButton sets its state again after the request.
        if (m_boostStatsButton.ButtonState != ButtonType.Inactive)
        {
            m_boostStatsButton.ButtonState = ButtonType.Inactive;
            StartCoroutine(BoostTeamStats(Context.BoostLevel + 1));

            if (SceneSingleton<TutorialView>.Instance.Viewing)
                SceneSingleton<TutorialView>.Instance.Finish();
        }
    }

    private void LockMonsterEditing(bool boostLock)
    {
        // Listeners are told whether monster editing is locked, and the back button shows loading
        // while it is locked.
        MonstersBoostLock(boostLock);

        m_backButton.ButtonState = boostLock ? ButtonType.Loading : ButtonType.CTP;
        m_boostUILock = boostLock;
    }

    public IEnumerator BoostTeamStats(int level)
    {
        SceneSingleton<RequestBlockerScreen>.Instance.Show();

        SpendStatBoostPotion request = Potion.BoostTeamStats(level);
        yield return request;

        // Only a successful request raises the boost level and locks editing. A failure shows the
        // error popup and waits for it to close.
        if (request.IsSuccessful)
        {
            Context.BoostIncrease();
            LockMonsterEditing(true);
        }
        else
        {
            yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(request);
        }

        // Runs in both cases, restoring the boost button's state and price for the current level.
        RefreshBoostButton();
        SceneSingleton<RequestBlockerScreen>.Instance.Hide();
    }
}
