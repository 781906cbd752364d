/*
 * Counts down to an end date using the time service's computed server time. It redraws its Text
 * label only when the whole-second count changes, and invokes Finished two seconds after the
 * countdown crosses zero.
 */
using System;
using System.Collections;
using MM.Online;
using UnityEngine;
using UnityEngine.UI;

// A timer with an end date. Launch events able to be set to fire when the timer hits zero.
[RequireComponent(typeof(Text))]
public class UITrainingTimer : MonoBehaviour
{
    public Action Finished = ()=>{};

    private Text m_timeLabel;
    private DateTime m_endDate = DateTime.MinValue;
    private TimeSpan m_remainingTime = TimeSpan.Zero;
    private TimeService m_timeService;
    private int m_lastTotalSeconds = 0;

    public TimeSpan RemainingTime
    {
        get { return m_remainingTime; }
    }

    public void Awake()
    {
        m_timeLabel = this.GetComponent<Text>();
        m_timeService = Services.TimeService;
    }

    public void Update()
    {
        // Firing needs the previous frame to have been positive, so it triggers once per crossing
        // and not at all for an end date already in the past.
        bool wasRunning = m_remainingTime > TimeSpan.Zero;
        m_remainingTime = m_endDate.Subtract(m_timeService.ComputedCurrentServerTime);

        if (wasRunning && m_remainingTime <= TimeSpan.Zero)
        {
            StartCoroutine(LaunchEvent());
        }

        int seconds = (int)m_remainingTime.TotalSeconds;
        if (m_timeLabel != null && m_lastTotalSeconds != seconds)
        {
            m_timeLabel.text = m_remainingTime.ToReadableString(false, 2);
            m_lastTotalSeconds = seconds;
        }
    }

    public void SetEndDate(DateTime endDate)
    {
        m_endDate = endDate;
        m_remainingTime = m_endDate.Subtract(Services.TimeService.ComputedCurrentServerTime);
        // Resets the cached second so the next Update normally redraws the label for the new date.
        m_lastTotalSeconds = -1;
    }

    public IEnumerator LaunchEvent()
    {
        yield return new WaitForSeconds(2.0f);
        Finished();
    }
}
