/*
 * Shows a black market map button while the market is available and removes it when the market
 * expires. The handler subscribes to the market's availability event when enabled and checks
 * availability at once. Each check destroys any existing button and creates a new one if the
 * market is available. It also restarts one expiry coroutine that destroys the button when the
 * time runs out.
 */
using System;
using System.Collections;
using MM.Online;
using MM.Online.Models;
using UnityEngine;

public class UIBlackMarketMapHandler : MonoBehaviour
{
    [SerializeField]
    private UIBlackMarketMapButton m_prefab = null;

    private ServerBlackMarket m_serverBlackMarket;

    private UIBlackMarketMapButton m_button;

    private void Awake()
    {
        // The black market object is cached once here, so the event subscription in OnEnable and
        // OnDisable always uses the same instance.
        m_serverBlackMarket = OnlineServiceManager.Instance.GetService<PlayerService>().Player.BlackMarket;
    }

    private void OnEnable()
    {
        m_serverBlackMarket.OnBlackMarketAvailable += OnBlackMarketAvailable;
        // Called directly after subscribing, so the button matches the current state without
        // waiting for the next event.
        OnBlackMarketAvailable();
    }

    private void OnDisable()
    {
        m_serverBlackMarket.OnBlackMarketAvailable -= OnBlackMarketAvailable;
    }

    private void OnBlackMarketAvailable()
    {
        // Any earlier button is removed first, so only one button exists after each check.
        gameObject.DestroyChildren();

        if (m_serverBlackMarket.IsAvailable)
        {
            m_button = Instantiate(m_prefab);
            m_button.transform.SetParent(transform, false);

            // Stopping first keeps only one expiry wait running when availability is reported more
            // than once.
            StopAllCoroutines();
            StartCoroutine(WaitOfferEnd());
        }
    }

    private IEnumerator WaitOfferEnd()
    {
        var playerService = OnlineServiceManager.Instance.GetService<PlayerService>();
        // The expiry time is read from the player service at the moment the wait starts, not from
        // the cached field.
        TimeSpan timeSpan = playerService.Player.BlackMarket.ExpireTime - Services.TimeService.ComputedCurrentServerTime;
        yield return new WaitForSecondsRealtime((float)timeSpan.TotalSeconds);

        gameObject.DestroyChildren();
    }
}
