/*
 * One daily reward row: Populate shows the reward's first sprite and a localized day title and
 * hides the timer, and SetTimer shows a countdown that calls the populator once it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Definitions;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class EventDailyRewardEntry : MonoBehaviour
{
    [SerializeField]
    Text m_rewardTitle;

    [SerializeField]
    TextTimer m_timer;

    [SerializeField]
    GameObject m_timerContainer;

    [SerializeField]
    SpriteResourceLoader m_icon;

    [SerializeField]
    string m_rewardIdentifier;

    public string RewardIdentifier { get { return m_rewardIdentifier; } }

    EventDailyAllRewardPopulator m_context;

    public void Populate(int day)
    {
        List<RewardsManifest.Reward> list = new List<RewardsManifest.Reward>();
        RewardDefinition reward = MonstersDatabase.Instance.GetReward(m_rewardIdentifier);
        GameManifest.Instance.Rewards.GetRewardSprites(reward, ref list, true);

        // Only the first sprite entry is used; an empty list makes this index throw.
        RewardsManifest.Reward firstReward = list[0];

        m_icon.Resource = firstReward.SpriteResource;

        string name = Singleton<Localization>.Instance.Translate(firstReward.Name);
        m_rewardTitle.SetText("DAILY_EVENT_REWARD_DAY", day, name);

        // Hidden on every populate, so only an entry later given SetTimer shows a countdown.
        m_timerContainer.SetActive(false);
    }

    public void SetTimer(DateTime expires, EventDailyAllRewardPopulator context)
    {
        m_context = context;
        m_timerContainer.SetActive(true);
        m_timer.Expires = expires;
        StartCoroutine(WaitForTimer());
    }

    IEnumerator WaitForTimer()
    {
        // Checked each frame until the timer reports finished; SetTimer has stored m_context
        // before this runs.
        yield return new WaitUntil(() => m_timer.Finished);
        m_context.OnActiveEventExpired();
    }
}
