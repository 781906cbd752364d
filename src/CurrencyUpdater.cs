/*
 * Shows the player's premium, soft and alliance currency, animating each label toward new values
 * when the wallet's visual balances change. OnEnable creates one CurrencyHandler per label from
 * the current balances and subscribes to VisualWalletUpdated until OnDisable. UpdateCurrency stops
 * running animations, then for each changed balance starts LerpCurrencies and plays a currency
 * effect for gains. Alliance currency is shown as 0 unless NUF allows it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MelriLor.Core;

public class CurrencyUpdater : MonoBehaviour
{
    /// <summary>
    /// Pairs a label with the value it currently shows, so an interrupted animation can resume from
    /// the displayed number.
    /// </summary>
    private class CurrencyHandler
    {
        public Text Label;
        public long Value;

        public CurrencyHandler(Text label, long value)
        {
            Label = label;
            Value = value;

            ApplyValue();
        }

        public void ApplyValue()
        {
            Label.text = LocalizationUtils.FormatThousandSeperator(Value);
        }
    }

    [SerializeField]
    private Text m_premiumCurrency;
    [SerializeField]
    private Text m_allianceCurrency;
    [SerializeField]
    private Text m_softCurrency;
    [SerializeField]
    private float m_tickDuration = 1f;

    private PlayerState m_playerState;
    private CurrencyHandler m_visualPremiumCurrency;
    private CurrencyHandler m_visualSoftCurrency;
    private CurrencyHandler m_visualAllianceCurrency;

    void OnEnable()
    {
        m_playerState = Singleton<PlayerState>.Instance;
        // Without a PlayerState nothing is subscribed and the handlers stay null.
        if (m_playerState)
        {
            m_playerState.Wallet.VisualWalletUpdated += UpdateCurrency;
            PlayerStateWallet wallet = m_playerState.Wallet;

            m_visualPremiumCurrency = new CurrencyHandler(m_premiumCurrency, wallet.VisualPremiumCurrency);
            m_visualSoftCurrency = new CurrencyHandler(m_softCurrency, wallet.VisualSoftCurrency);
            m_visualAllianceCurrency = new CurrencyHandler(m_allianceCurrency, NUF.ShowAllianceCurrency() ? wallet.VisualAllianceCurrency : 0);
        }
    }

    void OnDisable()
    {
        if (m_playerState)
        {
            m_playerState.Wallet.VisualWalletUpdated -= UpdateCurrency;
        }
    }

    void UpdateCurrency()
    {
        // Stopping running animations first leaves each handler's Value where it stopped, so a new
        // animation starts from what the label shows rather than jumping.
        StopAllCoroutines();

        PlayerStateWallet wallet = m_playerState.Wallet;
        long newPremiumCurrency = wallet.VisualPremiumCurrency;
        long newSoftCurrency = wallet.VisualSoftCurrency;
        long newAllianceCurrency = NUF.ShowAllianceCurrency() ? wallet.VisualAllianceCurrency : 0;

        if (m_visualPremiumCurrency.Value != newPremiumCurrency)
        {
            StartCoroutine(LerpCurrencies(m_visualPremiumCurrency, newPremiumCurrency));
            // StartCoroutine runs the animation's first step at once, but with alpha 0 that step
            // keeps Value at its start, so the effect still measures from the old displayed value.
            ShowCurrencyFX(RewardsManifest.CurrencyType.PremiumCurrency, m_visualPremiumCurrency.Value, newPremiumCurrency);
        }

        if (m_visualSoftCurrency.Value != newSoftCurrency)
        {
            StartCoroutine(LerpCurrencies(m_visualSoftCurrency, newSoftCurrency));
            ShowCurrencyFX(RewardsManifest.CurrencyType.SoftCurrency, m_visualSoftCurrency.Value, newSoftCurrency);
        }

        if (m_visualAllianceCurrency.Value != newAllianceCurrency)
        {
            StartCoroutine(LerpCurrencies(m_visualAllianceCurrency, newAllianceCurrency));
            ShowCurrencyFX(RewardsManifest.CurrencyType.AllianceCurrency, m_visualAllianceCurrency.Value, newAllianceCurrency);
        }
    }

    void ShowCurrencyFX(RewardsManifest.CurrencyType type, long current, long target)
    {
        // Only gains play the effect; a drop in balance just animates down.
        if (target > current)
        {
            var diff = target - current;
            SceneSingleton<CurrencyFX>.Instance.Show(type, (int)diff);
        }
    }

    IEnumerator LerpCurrencies(CurrencyHandler handler, long end)
    {
        float startTime = Time.time;
        float endTime = startTime + m_tickDuration;
        long start = handler.Value;
        long prev = start;
        // diff may be negative, which animates a decrease.
        long diff = end - start;
        while (Time.time < endTime)
        {
            // Example: going from 100 to 1100 over 1 second shows 350 after 0.25 seconds.
            float alpha = (Time.time - startTime) / m_tickDuration;
            handler.Value = start + (long)(diff * alpha);
            // Text is rewritten only when the integer value changes, not every frame.
            if (handler.Value != prev)
            {
                handler.ApplyValue();
                prev = handler.Value;
            }
            yield return null;
        }

        // Always ends on the exact target. With a duration of 0 or less, the loop is skipped and
        // the value jumps straight there.
        handler.Value = end;
        handler.ApplyValue();
    }
}
