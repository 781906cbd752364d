/*
 * Black market window that builds premium and soft offer slots from the player's server-side black
 * market. Show calls UpdateView and starts a coroutine that closes the window once the market
 * expires. UpdateView clears the slot containers, re-reads the black market, creates one offer per
 * container and sets the timer, sprites and refresh counter. A refresh request, on success,
 * cancels the old expiry wait, rebuilds the view and starts a new wait. Wallet changes update the
 * refresh button while the window is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MM.Online;
using MM.Online.Models;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIBlackMarket : Window, IShowable
{
    private const string offerLetterSoft = "n";
    private const string offerLetterPremium = "p";

    [SerializeField]
    private List<GameObject> m_premiumContainers = null;

    [SerializeField]
    private List<GameObject> m_softContainers = null;

    [SerializeField]
    private UIBlackMarketOffer m_prefabShard = null;

    [SerializeField]
    private UIBlackMarketOffer m_prefabArtefact = null;

    [SerializeField]
    private UIBlackMarketOffer m_prefabCurrency = null;

    [SerializeField]
    private TextTimer m_endsIn = null;

    [SerializeField]
    private SpriteResourceLoader m_spriteCharacter = null;

    [SerializeField]
    private SpriteResourceLoader m_spriteTruck = null;

    [SerializeField]
    private UberButton m_uberRefresh = null;

    [SerializeField]
    private ButtonPricingPopulator m_refreshPricingPopulator = null;

    [SerializeField]
    private Text m_refresh = null;

    private ServerBlackMarket m_blackMarket;

    private void OnEnable()
    {
        // Subscribing only while enabled keeps wallet updates from reaching a disabled window.
        PlayerState.Instance.Wallet.WalletUpdated += RefreshButtonState;
    }

    private void OnDisable()
    {
        PlayerState.Instance.Wallet.WalletUpdated -= RefreshButtonState;
    }

    private void RefreshButtonState()
    {
        // The button is greyed out when no refreshes remain, or when the price can't be afforded
        // and isn't premium currency. An unaffordable premium price stays active, and pressing it
        // opens the store from RefreshRoutine.
        if (m_blackMarket.RefreshLeft == 0 || (!m_refreshPricingPopulator.CanAfford && !m_refreshPricingPopulator.RequiresPremiumCurrency))
        {
            m_refreshPricingPopulator.gameObject.SetActive(false);
            m_uberRefresh.ButtonState = ButtonType.Inactive;
        }
        else
        {
            m_refreshPricingPopulator.gameObject.SetActive(true);
            m_uberRefresh.ButtonState = ButtonType.Normal;
        }
    }

    public void Show()
    {
        // Visual currency updates are allowed again while this window is shown.
        PlayerState.Instance.Wallet.BlockVisualCurrencyUpdate = false;

        UpdateView();
        StartCoroutine(WaitOfferEnd());
    }

    private IEnumerator WaitOfferEnd()
    {
        // The wait runs in real time from the server's current time to the market's expiry. A past
        // expiry gives a negative wait, which ends on the next frame.
        TimeSpan timeSpan = m_blackMarket.ExpireTime - Services.TimeService.ComputedCurrentServerTime;

        yield return new WaitForSecondsRealtime((float)timeSpan.TotalSeconds);

        string timeOutDescription = Localization.Instance.Translate("OFFER_ENDED");
        ErrorContext context = new ErrorContext(timeOutDescription, "OK", null, ButtonType.CTP, ButtonType.Normal, "SORRY");

        yield return ErrorPopup.Instance.ShowAndWait(context);

        // After the player dismisses the "offer ended" popup, the window leaves through the same
        // Back transition as the back button.
        Back();
    }

    private void UpdateView(bool isRefresh = false)
    {
        // Old offers are destroyed first, so calling this again, as a refresh does, does not stack
        // duplicate offers.
        m_softContainers.ForEach(go => go.DestroyChildren());
        m_premiumContainers.ForEach(go => go.DestroyChildren());

        // The black market is re-read each time, so a refresh shows the player's current market
        // data.
        m_blackMarket = OnlineServiceManager.Instance.GetService<PlayerService>().Player.BlackMarket;

        SetOffers(ref m_premiumContainers, offerLetterPremium);
        SetOffers(ref m_softContainers, offerLetterSoft);

        m_endsIn.Expires = m_blackMarket.ExpireTime;

        m_spriteCharacter.Resource = GameManifest.Instance.GenericGraphicsManifest.GetGenericSprite("blackmarket_character");
        m_spriteTruck.Resource = GameManifest.Instance.GenericGraphicsManifest.GetGenericSprite("blackmarket_truck");

        m_refreshPricingPopulator.Populate(m_blackMarket.RefreshCost, 1);
        // Shown as remaining over total, e.g. "2/5".
        m_refresh.text = string.Format("{0}/{1}", m_blackMarket.RefreshLeft, m_blackMarket.TotalRefreshCount);

        // The animation trigger tells a first open apart from a rebuild after a refresh.
        Animator.SetTrigger(isRefresh ? "Refresh" : "Open");

        RefreshButtonState();
    }

    private void SetOffers(ref List<GameObject> containers, string offerLetter)
    {
        for (int i = 0; i < containers.Count; ++i)
        {
            // Slot ids are the letter plus a 1-based index. Three premium containers ask for "p1",
            // "p2" and "p3".
            var buttonId = offerLetter + (i + 1);
            ServerBlackMarket.SlotItem item = m_blackMarket.GetSlot(buttonId);

            var reward = GetReward(item);
            // Soft slots use the currency prefab and premium slots use the shard prefab. An
            // artefact reward overrides either with the artefact prefab.
            var uiPrefab = (offerLetter == offerLetterSoft) ? m_prefabCurrency : m_prefabShard;

            if (reward.Currency == RewardsManifest.CurrencyType.Artefact)
            {
                uiPrefab = m_prefabArtefact;
            }

            UIBlackMarketOffer button = Instantiate(uiPrefab);
            button.transform.SetParent(containers[i].transform, false);
            button.Populate(buttonId, item.Purchased, item.Pricing, reward, item.Reward);
        }
    }

    private RewardsManifest.Reward GetReward(ServerBlackMarket.SlotItem item)
    {
        List<RewardsManifest.Reward> rewards = new List<RewardsManifest.Reward>();
        GameManifest.Instance.Rewards.GetRewardSprites(item.Reward, ref rewards);

        // Only the first reward entry for the slot is used.
        RewardsManifest.Reward reward = rewards[0];
        return reward;
    }

    public void Refresh()
    {
        StartCoroutine(RefreshRoutine());
    }

    private IEnumerator RefreshRoutine()
    {
        if (PlayerState.Instance.Wallet.CanAfford(m_blackMarket.RefreshCost))
        {
            m_uberRefresh.ShowLoading();
            // The blocker screen stays up until the refresh request finishes.
            SceneSingleton<RequestBlockerScreen>.Instance.Show();
            BlackMarketRefreshRequest request = BlackMarket.Refresh();
            yield return request;
            SceneSingleton<RequestBlockerScreen>.Instance.Hide();
            m_uberRefresh.HideLoading();

            MM.Log.DebugYellow($"Refresh IsSuccessful {request.IsSuccessful}");
            if (request.IsSuccessful)
            {
                // The old expiry wait is stopped because the refreshed market has its own expiry.
                // The new wait starts only after UpdateView has loaded that market.
                StopAllCoroutines();

                UpdateView(true);
                StartCoroutine(WaitOfferEnd());
            }
        }
        else
        {
            // When the player can't afford the refresh cost, the store opens with an
            // out-of-resource context instead.
            StoreScreenContext context = new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.OutOfResource);
            WindowFlow.Trigger("Store", context);
        }
    }

    public void Back()
    {
        MM.Log.DebugYellow($"Back");
        WindowFlow.Trigger("Back");
    }
}
