/*
 * Map button for one event: Init stores the event, picks a localized label from its status, shows
 * the icon of the best qualified reward when collecting or the next qualifiable one otherwise, and
 * starts a countdown to the event end. UpdateStatus drives the animator and badges from the
 * current status and can be called again when that status changes. When the timer finishes the
 * button hides and raises Expired, and clicks raise Clicked only for New, Active and Collect
 * events.
 */
using System;
using System.Collections;
using Definitions;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using MM.Online;

public class UIEventButton : MonoBehaviour
{
    public Text EventName;
    public Text MasterLevelLock;

    [SerializeField]
    protected Animator m_animator;

    [SerializeField]
    protected TextTimer m_timer;

    [SerializeField]
    SpriteResourceLoader m_dailyIcon;

    [SerializeField]
    GameObject m_newBadge;

    [SerializeField]
    GameObject m_exclaimationBadge;

    MapEvent m_event;

    /// <summary>
    /// Each event starts with an empty handler, so raising it with no subscribers does not throw.
    /// </summary>
    public event Action<UIEventButton> Clicked = (a) => { };
    public event Action<UIEventButton> Claimed = (a) => { };
    public event Action<UIEventButton> Expired = (a) => { };
    public event Action<UIEventButton> OfferClicked = (a) => { };

    public MapEvent Event { get { return m_event; } }

    /// <summary>
    /// Indexed by the status's integer value: 0 gives 0, 1 and 2 both give 1, 3 gives 2 and 4 gives
    /// 3; a value outside 0 to 4 throws.
    /// </summary>
    static int[] s_buttonTypeMapping = { 0, 1, 1, 2, 3 };

    public void Init(MapEvent mapEvent)
    {
        m_event = mapEvent;
        m_timer.Expires = m_event.EndDate;

        var locService = Singleton<Localization>.Instance;

        switch (mapEvent.StatusData.Status)
        {
            case MapEventService.MapEventStatusResult.StatusType.Locked:
            case MapEventService.MapEventStatusResult.StatusType.New:
            case MapEventService.MapEventStatusResult.StatusType.Active:
                // Locked, New and Active share one label: a Daily definition gives translated
                // "DAILY", any other type "WEEKLY".
                var eventType = m_event.Definition.Type == EventDefinition.EventType.Daily ? locService.Translate("DAILY" ) : locService.Translate("WEEKLY");
                EventName.text = eventType;
                break;
            case MapEventService.MapEventStatusResult.StatusType.Collect:
                EventName.text = locService.Translate("COLLECT");
                break;
            case MapEventService.MapEventStatusResult.StatusType.Complete:
                EventName.text = locService.Translate("DAILY_COMPLETE");
                break;
        }

        // In Collect the icon shows what can be claimed now; in every other status it shows the
        // next reward to aim for.
        var reward = mapEvent.StatusData.Status == MapEventService.MapEventStatusResult.StatusType.Collect ?
            m_event.GetBestQualifiedReward() : m_event.GetNextQualifiableReward();
        var list = new System.Collections.Generic.List<RewardsManifest.Reward>();

        GameManifest.Instance.Rewards.GetRewardSprites(reward, ref list, false);

        var firstReward = list[0];

        // Artefact rewards take their sprite from the artefact manifest, using the reward's Name
        // as the identifier.
        if (firstReward.Currency == RewardsManifest.CurrencyType.Artefact)
        {
            m_dailyIcon.Resource = GameManifest.Instance.Artefacts.GetSpriteResourceByIdentifier(firstReward.Name);
        }
        else
        {
            m_dailyIcon.Resource = firstReward.SpriteResource;
        }

        MasterLevelLock.text = m_event.MasterLevelLock.ToString();

        UpdateStatus();

        // If the timer already reports finished here, no wait starts, so this call leads to no
        // Expired.
        if (!m_timer.Finished)
        {
            StartCoroutine(WaitForTimer());
        }

    }

    public void OnRewardCollected()
    {
        gameObject.SetActive(false);
        if (Claimed != null)
        {
            Claimed(this);
        }
    }

    public void UpdateStatus()
    {
        m_animator.SetInteger("EventButtonType", s_buttonTypeMapping[(int)m_event.StatusData.Status]);
        m_animator.SetBool("Offer", m_event.StatusData.OfferAvailable);

        m_newBadge.SetActive(m_event.StatusData.Status == MapEventService.MapEventStatusResult.StatusType.New);
        m_exclaimationBadge.SetActive(m_event.StatusData.Status == MapEventService.MapEventStatusResult.StatusType.Collect);
    }

    IEnumerator WaitForTimer()
    {
        yield return new WaitUntil(() => m_timer.Finished);
        OnTimerComplete();
    }

    void OnTimerComplete()
    {
        gameObject.SetActive(false);
        if (Expired != null)
        {
            Expired(this);
        }
    }

    public void UIClick()
    {
        if (m_event.StatusData.Status == MapEventService.MapEventStatusResult.StatusType.New ||
            m_event.StatusData.Status == MapEventService.MapEventStatusResult.StatusType.Active ||
            m_event.StatusData.Status == MapEventService.MapEventStatusResult.StatusType.Collect)
        {
            Clicked(this);
        }
    }

    public void OfferClick()
    {
        OfferClicked(this);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
