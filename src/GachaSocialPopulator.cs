using System.Collections;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bonus-summon tab; it stays locked until the bonus summon is enabled.
/// </summary>
public class GachaSocialPopulator : MonoBehaviour
{
    [SerializeField] private TextTimer m_nextFreeTimer;
    [SerializeField] private GameObject m_locked;

    private PlayerState m_playerState;
    private Popup m_popup;

    private void OnEnable()
    {
        bool enabled = NUF.SurplusGachaEnabled();

        if(enabled)
            Populate();
        m_locked.SetActive(!enabled);
    }

    private void Awake()
    {
        m_playerState = Singleton<PlayerState>.Instance;
    }

    public void Populate()
    {
        // Update the timer now - just in case it has refreshed since we came to the shop
        UpdateTimer();

        // canAfford needs both the wallet and the inventory to cover the price; the free timer
        // running out is enough by itself.
        var surplusGachaPricing = PricingDatabase.Instance.GetDefinition("gacha_social");
        bool canAffordFree = m_playerState.Wallet.CanAfford(surplusGachaPricing);
        bool canAfford = canAffordFree && m_playerState.Inventory.CanAfford(surplusGachaPricing);
        if (m_nextFreeTimer.Finished || canAfford)
        {
            StartCoroutine(OnSurplusGachaCoroutine());
        }
    }

    /// <summary>
    /// Opens the summon popup and waits for it to become active and then exit before refreshing the
    /// timer, since the result can change the next free time.
    /// </summary>
    private IEnumerator OnSurplusGachaCoroutine()
    {
        // Trigger the summon popup
        State state = Singleton<WindowFlow>.Instance.Trigger("SurplusPopup");

        // Wait until the popup is shown
        yield return new WaitUntil(() =>
        {
            return Singleton<WindowFlow>.Instance.ActiveState == state;
        });

        // Wait until the popup has been closed
        yield return new WaitUntil(() =>
        {
            return state.StateHasExited;
        });

        // Update the timer now - just in case the item summoned got us a refresh
        UpdateTimer();
    }

    private void UpdateTimer()
    {
        // (Re)Configure the timer
        m_nextFreeTimer.Expires = m_playerState.Gacha.NextSurplusFreePlay;
    }

    private IEnumerator WaitForFreeGacha()
    {
        while (m_nextFreeTimer.Finished == false)
        {
            yield return new WaitForEndOfFrame();
        }

        OnFreeGachaReady();
    }

    private void OnFreeGachaReady()
    {
        Populate();
    }
}
