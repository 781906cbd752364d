/*
 * Shows the weekly event entry window. Show stores the event, fills the reward slots, picks a
 * monster or non-monster animator layout from the first reward, and sets the expiry timer.
 * Disabling the window always triggers Back and closes the current event, unless EnterEvent has
 * first set its flag to enter the event instead.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

using MelriLor.FenbeLio;

public class UIWeeklyEventEnter : Window, IShowable<MapEvent>
{
    #region Private Fields
	[SerializeField]
	private Transform[] m_rewardItemSlots;
	[SerializeField]
	private TextTimer m_timer;
	[SerializeField]
	private GameObjectResourceLoader m_monsterPortrait = null;
	[SerializeField]
	private GameObjectResourceLoader m_monsterLogo = null;
	[SerializeField]
	private UIWeeklyRewardItem m_rewardItemGeneric = null;
	[SerializeField]
	private UIWeeklyRewardItem m_rewardItemArtefact = null;
	MapEvent m_event = null;
	bool m_enteringEvent = false;
	#endregion

	#region Public Methods
    public void Show(MapEvent mapEvent)
    {
		m_event = mapEvent;
		m_enteringEvent = false;

		PopulateRewards();
    }
	#endregion

	#region Private Functions
	void PopulateRewards()
	{
		List<RewardsManifest.Reward> rewards = new List<RewardsManifest.Reward>(1);
		List<KeyValuePair<int, Definitions.RewardDefinition>> rewardsList = m_event.GetAllEventRewards();
		List<Definitions.RewardDefinition> qualifiedRewards = m_event.GetQualifiedRewards();

		if (rewardsList.Count > 0)
		{
			if (string.IsNullOrEmpty(rewardsList[0].Value.MonsterIdentifier))
			{
				// The first reward alone decides the layout: 0 without a monster, or 1 with the
				// monster's portrait and logo from graphics index 0.
				m_animator.SetInteger("WeeklyReward", 0);
			}
			else
			{
				m_animator.SetInteger("WeeklyReward", 1);
				string monsterId = rewardsList[0].Value.MonsterIdentifier;
				var monsterManifest = GameManifest.Instance.Monsters.GetMonster(monsterId);
				var graphics = monsterManifest.GetGraphics(0);
				m_monsterPortrait.Resource = graphics.DetailsPortrait;
				m_monsterLogo.Resource = graphics.MonsterLogo;
			}

			// Rewards beyond the available slots are dropped; for example, five rewards and three
			// slots fill three.
			int loopCount = Mathf.Min(rewardsList.Count, m_rewardItemSlots.Length);
			for (int i = 0; i < loopCount; ++i)
			{
				rewards.Clear();

				var reward = rewardsList[i];
				// The list is cleared on each pass, and only the first sprite entry per reward is
				// used.
				GameManifest.Instance.Rewards.GetRewardSprites(reward.Value, ref rewards, false);
				var rewardToPopulate = rewards[0];

				var slot = m_rewardItemSlots[i];

				// Object.Destroy is deferred, so the old children stay alongside the new item
				// until the frame ends.
				slot.gameObject.DestroyChildren();

				UIWeeklyRewardItem weeklyRewardItem = Instantiate(
					rewardToPopulate.Currency == RewardsManifest.CurrencyType.Artefact ? m_rewardItemArtefact : m_rewardItemGeneric);
				
				weeklyRewardItem.transform.SetParent(slot, false);
				// The key is shown as the battle count, and the tick appears when the reward is in
				// the qualified list.
				weeklyRewardItem.Populate(rewardToPopulate, reward.Key, qualifiedRewards.Contains(reward.Value));
			}
		}

		m_timer.Expires = m_event.EndDate;
	}

	#endregion

	#region Private Methods
	void OnDisable()
	{
		WindowFlow.Trigger("Back");

		if (m_enteringEvent)
		{
			return;
		}

		MelriLor.Core.Singleton<EventsService>.Instance.CloseCurrentEvent();
	}
	#endregion

	#region Public Button Handlers
	public void EnterEvent()
	{
		// Set before hiding, so any OnDisable that hiding causes skips closing the event.
		m_enteringEvent = true;
		HideWindow();
		SceneSingleton<BootLoader>.Instance.Loading(false);

		MelriLor.Core.Singleton<EventsService>.Instance.EnterCurrentEvent();
	}
	#endregion
}
