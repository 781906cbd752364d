/*
 * Entry window for a map event: Show stores the event and fills the reward icon, amount, name,
 * qualification tick and end timer. Disabling the window always triggers Back, and also closes the
 * current event unless EnterEvent has set the entering flag, so that flag must be set before the
 * window hides.
 */
using UnityEngine.UI;
using Definitions;
using MM.Online;
using MelriLor.Core;
using UnityEngine;

public class UIDailyEventEnter : Window, IShowable<MapEvent>
{
    [SerializeField]
    SpriteResourceLoader m_icon;

    [SerializeField]
    Text m_rewardValue;

    [SerializeField]
    LocalizeText m_rewardName;

    [SerializeField]
    GameObject m_rewardTick;

    [SerializeField]
    TextTimer m_timer;

    MapEvent m_event;
    bool m_enteringEvent;

    public void Show(MapEvent mapEvent)
    {
        m_event = mapEvent;
        m_enteringEvent = false;

        PopulateRewards();
    }

    void OnDisable()
    {
        WindowFlow.Trigger("Back");

        // EnterEvent sets this flag before HideWindow, so entering keeps the event open; any other
        // way of closing the window closes the event.
        if (m_enteringEvent)
            return;

        Singleton<EventsService>.Instance.CloseCurrentEvent();
    }
    void PopulateRewards()
    {
        var rewards = new System.Collections.Generic.List<RewardsManifest.Reward>();
        var eventRewards = m_event.GetAllEventRewards();
        var qualifiedReward = m_event.GetBestQualifiedReward();
        var rewardQualified = (qualifiedReward != null);
        m_rewardTick.SetActive(rewardQualified);

        if (eventRewards.Count > 0)
        {
            GameManifest.Instance.Rewards.GetRewardSprites(eventRewards[0].Value, ref rewards, false);

            var firstReward = rewards[0];

            m_icon.Resource = firstReward.SpriteResource;

            // The "#,0" format groups thousands with the current culture's separator and always
            // shows at least one digit, so 12500 becomes "x 12,500" and 0 becomes "x 0".
            m_rewardValue.text = string.Format("x {0:#,0}", firstReward.Value);

            m_rewardName.SetKey(firstReward.Name);
        }

        m_timer.Expires = m_event.EndDate;
    }

    public void EnterEvent()
    {
        m_enteringEvent = true;
        HideWindow();
        SceneSingleton<BootLoader>.Instance.Loading(false);
        Singleton<EventsService>.Instance.EnterCurrentEvent();
    }

    public void ShowEventInfo()
    {
        WindowFlow.Trigger("EventDailyInfoPopup");
    }
}
