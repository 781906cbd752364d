/*
 * Shows a battle revive offer with a countdown. Open reads the player's inventory and calls
 * Initialise, which starts one of two timers: a short offer window when revives remain, otherwise
 * a wait until the next revive becomes available. Update ticks both timers each frame against
 * server time and refreshes the text only when the whole-second count changes. An expired offer
 * counts as a cancel, and an ended wait switches to the offer. Accepting runs a coroutine that
 * requests the revive and reports its success through OnReviveSuccess.
 */
using System;
using System.Collections;
using MM.Online;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class ReviveMonstersScreen : Popup, IPopupOpener
{
    [SerializeField] private TextModifyComponent m_timerText;

    [SerializeField] private Text m_nextReviveTimerText;
    [SerializeField] private UberButton m_reviveButton;

    // When to show the offer until.
    [SerializeField]
    private int m_availableFor = 30;

    private PlayerStateInventory m_playerStateInventory;
    
    private DateTime m_quickOfferExpiration;
    private DateTime m_nextReviveAvailable;

    private TimeService m_timeService;
    private bool m_quickTimerWaiting;
    private bool m_nextAvailableTimerWaiting;

    /// <summary>
    /// Both timers share this, which works because the shown flows run only one timer at a time.
    /// </summary>
    private int m_secondsRemaining;

    public Action OnReviveCancelled { get; set; }

    public Action<bool> OnReviveSuccess { get; set; }

    public override void Opened()
    {
        base.Opened();
    }

    public override void Close()
    {
        base.Close();
    }

    private void Update()
    {
        UpdateQuickTimer();
        UpdateNextAvailableTimer();
    }


    private void UpdateNextAvailableTimer()
    {
        if (m_nextAvailableTimerWaiting)
        {
            TimeSpan timeSpan = m_nextReviveAvailable.Subtract(m_timeService.ComputedCurrentServerTime);
            // Casting truncates, so 2.9 s left gives 2, and an overdue time gives a negative value
            // that is clamped to 0.
            int roundedUpSeconds = Mathf.Max(0, (int)timeSpan.TotalSeconds);

            if (m_secondsRemaining != roundedUpSeconds)
            {
                m_nextReviveTimerText.text = timeSpan.ToReadableString(false);
                m_secondsRemaining = roundedUpSeconds;
            }

            if (roundedUpSeconds == 0)
            {
                m_animator.SetTrigger("NoReviveClose");
                // Play Close Animation
                m_nextAvailableTimerWaiting = false;
                // Passing 1 switches straight to the quick offer once the wait ends, without
                // reading RevivesRemaining again.
                Initialise(1);
            }
        }
    }

    private void UpdateQuickTimer()
    {
        if (m_quickTimerWaiting)
        {
            TimeSpan timeSpan = m_quickOfferExpiration.Subtract(m_timeService.ComputedCurrentServerTime);
            int roundedUpSeconds = Mathf.Max(0, (int)timeSpan.TotalSeconds);

            if (m_secondsRemaining != roundedUpSeconds)
            {
                m_timerText.SetTimeSpanLongReadable(timeSpan).Invalidate();
                m_secondsRemaining = roundedUpSeconds;
            }
           
            if (roundedUpSeconds == 0)
            {
                // The expired offer goes through the same path as a player cancel, so
                // OnReviveCancelled fires in both cases.
                OnReviveCancel();
                m_quickTimerWaiting = false;
            }
        }
    }

    public void OnReviveCancel()
    {
        m_quickTimerWaiting = false;
        m_animator.SetTrigger("ReviveClose");
        
        if (OnReviveCancelled != null)
            OnReviveCancelled();
    }


    public void OnReviveAccepted()
    {
        m_quickTimerWaiting = false;
        StartCoroutine(PurchaseRevive());
    }

    private IEnumerator PurchaseRevive()
    {
        // The request uses the player monster's max health cast to int, so 150.7 becomes 150.
        ReviveAndRetryRequest revive = MM.Online.Battle.BattleRevive((int)SceneSingleton<Battle>.Instance.PlayerMonster.Health.MaxHealth);
        // Yielding the request waits for it to finish before the close animation and callback run.
        yield return revive;
        m_animator.SetTrigger("ReviveClose");

        if (OnReviveSuccess != null)
            OnReviveSuccess(revive.IsSuccessful);
    }

    private void Initialise(int revivesRemaining)
    {
        // Set up the time service.
        m_timeService = Services.TimeService;
        
        if (revivesRemaining > 0)
        {
            // We have revives, start off the timer for the cheap one.
            m_quickTimerWaiting = true;
            // With the default of 30, the offer expires 30 seconds of server time after opening.
            m_quickOfferExpiration = m_timeService.ComputedCurrentServerTime + TimeSpan.FromSeconds(m_availableFor);
            m_animator.SetTrigger("ReviveEnter");
        }
        else
        {
            m_nextAvailableTimerWaiting = true;
            m_nextReviveAvailable = m_playerStateInventory.ReviveNextAvailable;
            m_animator.SetTrigger("NoReviveEnter");
        }
    }

    public bool Open()
    {
        m_timerText.Initialise();

        // This must be set before Initialise, because the no-revive branch reads
        // ReviveNextAvailable from it.
        m_playerStateInventory = Singleton<PlayerState>.Instance.Inventory;

        Initialise((int) m_playerStateInventory.RevivesRemaining);

        return true;
    }
}
