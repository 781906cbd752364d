/*
 * Drives the artefact summon screen: the pool view or an empty-pool message, the free-summon
 * timer, the remaining-count label and the summon price. OnEnable hides every section, then
 * UpdatePoolUI sets the timer, picks the state, whose setter redraws the sections, fills the
 * rarity frames and starts a coroutine that updates the price once the free timer finishes. A
 * summon sends the request, waits for the captured-artefact screen to come and go, then reruns
 * UpdatePoolUI.
 */
using Definitions;
using MelriLor.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MM.Online;


public class GachaArtefactPopulator : MonoBehaviour
{
    [SerializeField]
    private TextTimer m_nextFreeTimer;

    [SerializeField]
    private ButtonPricingPopulator m_gachaPricing;

    [SerializeField]
    private Text m_remainingArtefactsText;

    [SerializeField]
    private GameObject m_timerContainer;

    [SerializeField]
    private GameObject m_summonButton;

    [SerializeField]
    private GameObject m_artefactsPool;

    [SerializeField]
    private GameObject m_gachaEmpty;

    [SerializeField]
    private GachaArtefactPoolPopulator m_aretfactPoolContext;

    public enum State
    {
        None,
        EmptyPool,
        PoolAvailable
    };

    private bool m_hasFreeGacha = false;

    /// <summary>
    /// Setting CurrentState always redraws through UpdateUI; None leaves every section as OnEnable
    /// hid it.
    /// </summary>
    private State m_state = State.None;
    public State CurrentState 
    { 
        get
        {
            return m_state;
        }
        set
        {
            m_state = value;
            UpdateUI();
        }
    }
    
    private void OnEnable()
    {
        // Ensure everything is off so we don't need to manage specifics when state changes
        m_timerContainer.SetActive(false);
        m_summonButton.SetActive(false);
        m_artefactsPool.SetActive(false);
        m_gachaEmpty.SetActive(false);

        UpdatePoolUI();
    }

    private void UpdatePoolUI()
    {
        PlayerStateGacha gachaState = PlayerState.Instance.Gacha;
        List<GachaArtefact> artefacts = gachaState.Artefacts;
        int pool = gachaState.Artefacts.Count;

        // Set before the state, whose refresh shows the timer only while it runs.
        m_nextFreeTimer.Expires = PlayerState.Instance.Gacha.NextArtefactFreePlay;
        CurrentState = pool > 0 ? State.PoolAvailable : State.EmptyPool;

        if (pool > 0)
        {
            m_aretfactPoolContext.Populate();
        }

        // Switch on the number left in the pool minus the count in the info list.
        int remaining = UnityEngine.Mathf.Max(pool - 3, 0);
        // A pool of 5 gives 2 and shows the label; a pool of 3 or fewer gives 0 and hides it,
        // though its text is still set.
        bool noneLeftToSummon = remaining <= 0;
       
        m_remainingArtefactsText.gameObject.SetActive(!noneLeftToSummon);
        m_remainingArtefactsText.SetText("GACHA_POOL_COUNT", remaining);

        UpdatePrice();
        // Each call starts its own wait coroutine, which ends after a single price update once the
        // timer has finished.
        StartCoroutine(WaitForFreeGacha());
    }

    private void UpdateUI()
    {
        switch(m_state)
        {
            case State.EmptyPool:
            {
                m_timerContainer.SetActive(false);
                m_summonButton.SetActive(false);
                m_artefactsPool.SetActive(false);

                // An empty pool hides the summon button, pool view and timer, leaving only the
                // empty message.
                m_gachaEmpty.SetActive(true);
                break;
            }
            case State.PoolAvailable:
            {
                m_gachaEmpty.SetActive(false);

                m_summonButton.SetActive(true);
                m_artefactsPool.SetActive(true);

                // The timer stays shown until it's hit 0 to indicate when next admission is permissable
                m_timerContainer.SetActive(!m_nextFreeTimer.Finished);
                                
                break;
            }
        }
    }
    
    public void OnSummonClicked()
    {
        // A premium price the player cannot pay opens the store with an out-of-resource context,
        // and no request is sent.
        if (m_gachaPricing.RequiresPremiumCurrency == true && m_gachaPricing.CanAfford == false)
        {
            StoreScreenContext ssc = new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.OutOfResource);
            WindowFlow.Instance.Trigger("Store", ssc);
            return;
        }
        StartCoroutine(Summon());
    }
        
    private IEnumerator Summon()
    {
        m_summonButton.GetComponent<UberButton>().ShowLoading();
        // The request is flagged free exactly when the free timer has finished, matching the zero
        // price UpdatePrice sets.
        bool isFree = m_nextFreeTimer.Finished;
        var request = MM.Online.Requests.Gacha.ArtefactGacha(isFree);
        yield return request;

        if (request.Artefact != null)
        {
            global::State previewState = WindowFlow.Instance.Trigger("CapturedArtefact", request.Artefact);
            // Waits first for the preview state to become active, then for it to exit, so the pool
            // refreshes only after the captured-artefact screen is left.
            yield return new UnityEngine.WaitUntil(() => { return WindowFlow.Instance.ActiveState == previewState; });
            yield return new UnityEngine.WaitUntil(() => { return previewState.StateHasExited; });

            // Refresh our UI
            UpdatePoolUI();
        }
        else
        {
            // With no artefact in the response the request's error is shown and the pool UI is not
            // refreshed.
            yield return ErrorPopup.Instance.ShowAndWait(request);
        }

        // Loading is cleared on both the success and error paths.
        m_summonButton.GetComponent<UberButton>().HideLoading();
    }

    private void OnArtefactGachaComplete(State state)
    {
    }

    private IEnumerator WaitForFreeGacha()
    {
        while (!m_nextFreeTimer.Finished)
        {
            // Polls once per frame, at end of frame, until the timer reports Finished.
            yield return new WaitForEndOfFrame();
        }

        OnFreeGachaReady();
    }

    private void OnFreeGachaReady()
    {
        UpdatePrice();
    }

    private void UpdatePrice()
    {
        // Quantity 0 once the free timer has finished, otherwise 1.
        m_gachaPricing.PriceQuantity = m_nextFreeTimer.Finished ? 0 : 1;
    }
}
