/*
 * On enable, each reward entry gets its day number, and the entry whose identifier equals the
 * current event's daily reward is highlighted and given the event-end countdown, whose expiry
 * closes the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Definitions;
using MelriLor.Core;

public class EventDailyAllRewardPopulator : MonoBehaviour
{
    [SerializeField]
    EventDailyInfoPopup m_context;

    [SerializeField]
    List<EventDailyRewardEntry> m_rewards = new List<EventDailyRewardEntry>();

    void OnEnable()
    {
        Populate();
    }

    public void Populate()
    {
        MapEvent currentEvent = Singleton<EventsService>.Instance.GetCurrentEvent();
        RewardDefinition lastCollectedReward = currentEvent.GetDailyReward();

        for (int i = 0; i < m_rewards.Count; i++)
        {
            // Days count from one, so list index 0 shows day 1, while the animator highlight below
            // takes the zero-based index.
            int day = i + 1;
            m_rewards[i].Populate(day);

            if (m_rewards[i].RewardIdentifier == lastCollectedReward.RewardIdentifier)
            {
                m_context.Animator.SetInteger("DayHighlight", i);
                m_rewards[i].SetTimer(currentEvent.EndDate, this);
            }
        }
    }

    public void OnActiveEventExpired()
    {
        m_context.Exit();
    }
}
