/*
 * Shows the rewards a finished daily or weekly map event has earned and claims them from the
 * server. Show picks a title key and tracking source from the event type, then builds one reward
 * row for each expanded reward item. Pressing collect runs a coroutine that calls
 * Events.CollectReward, records each earned currency, plays an evolution popup for each monster
 * reward and then navigates back. Disabling the window destroys the rows, clears the reward list
 * and closes the current event in EventsService.
 */
using MM;
using MM.Online;
using MelriLor.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIEventCollectRewardWindow : Window, IShowable<UIEventButton>
{
	[SerializeField]
	private LocalizeText m_title;

	[SerializeField]
	private RewardPopulator m_rewardPrefab;

	[SerializeField]
	private RewardPopulator m_rewardArtefactPrefab;

	[SerializeField]
	private Transform m_rewardContainer;

	[SerializeField]
	private UberButton m_collectButton;

	private UIEventButton m_eventButton;

	private MapEvent m_event;

	private TrackingCurrencyGainedSource mTrackingSource;

	/// <summary>
	/// PopulateRewards fills this list and CollectRewardCoroutine reads it again, so it must still
	/// hold the shown rewards when collect is pressed. OnDisable empties it.
	/// </summary>
	private List<RewardsManifest.RewardItem> m_AllRewards = new List<RewardsManifest.RewardItem>();

	public void Show(UIEventButton eventButton)
	{
		m_eventButton = eventButton;
		m_event = m_eventButton.Event;
		// Any type other than Daily, Weekly included, gets the weekly title and tracking source.
		if (eventButton.Event.Definition.Type == Definitions.EventDefinition.EventType.Daily)
		{
			m_title.SetKey("DAILY_EVENT_REWARD_GIVEN");
			mTrackingSource = TrackingCurrencyGainedSource.DailyEvent;
		}
		else
		{
			m_title.SetKey("WEEKLY_EVENT_REWARD_GIVEN");
			mTrackingSource = TrackingCurrencyGainedSource.WeeklyEvent;
		}
		PopulateRewards();
	}

	private void OnDisable()
	{
		m_rewardContainer.gameObject.DestroyChildren();
		m_AllRewards.Clear();
		Singleton<EventsService>.Instance.CloseCurrentEvent();
	}

	private void PopulateRewards()
	{
		m_collectButton.ButtonState = ButtonType.CTP;
		List<Definitions.RewardDefinition> qualifiedRewards = m_event.GetQualifiedRewards();
		// Expands the qualified reward definitions into individual items and appends them to
		// m_AllRewards.
		GameManifest.Instance.Rewards.GetAllRewards(qualifiedRewards, m_AllRewards, true);
		int i = 0;
		for (int count = m_AllRewards.Count; i < count; i++)
		{
			RewardsManifest.Reward reward = m_AllRewards[i].Reward;
			// Artefact rewards use the separate artefact prefab. Every other currency uses the
			// standard prefab.
			RewardPopulator rewardPopulator = UnityEngine.Object.Instantiate((reward.Currency != RewardsManifest.CurrencyType.Artefact) ? m_rewardPrefab : m_rewardArtefactPrefab);
			// Passing false keeps the row's local layout instead of its world position when it is
			// reparented under the container.
			rewardPopulator.transform.SetParent(m_rewardContainer, false);
			rewardPopulator.Populate(reward, mTrackingSource, true);
		}
	}

	public void CollectReward()
	{
		StartCoroutine(CollectRewardCoroutine());
	}

	private IEnumerator CollectRewardCoroutine()
	{
		m_collectButton.ShowLoading();
		MapEvent eventResult = m_eventButton.Event;
		MapEventCollectReward response = Events.CollectReward(eventResult.EventID);
		// Yielding the request suspends the coroutine until the server call completes.
		yield return response;
		if (response.IsSuccessful)
		{
			m_eventButton.OnRewardCollected();
			int rewards = m_AllRewards.Count;
			for (int i = 0; i < rewards; i++)
			{
				RewardsManifest.RewardItem rewardItem = m_AllRewards[i];
				Tracking.Earned(rewardItem.Reward.Currency, rewardItem.Reward.Value, mTrackingSource);
				if (!string.IsNullOrEmpty(rewardItem.MonsterID))
				{
					Definitions.MonsterDefinition monsterDefinition = Singleton<PlayerState>.Instance.Monsters.Find((Definitions.MonsterDefinition m) => m.MonsterIdentifier == rewardItem.MonsterID);
					if (monsterDefinition != null)
					{
						MonsterEvolutionContext context = new MonsterEvolutionContext(monsterDefinition, rewardItem.Reward.Value);
						State monsterEvoState = WindowFlow.Trigger("MonsterEvolutionPopup", context);
						// Waits for the popup state to become active and then for it to exit, so
						// the popups for several monster rewards play one after another.
						yield return new WaitUntil(() => WindowFlow.ActiveState == monsterEvoState);
						yield return new WaitUntil(() => monsterEvoState.StateHasExited);
					}
				}
			}
		}
		else
		{
			yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(response);
		}
		// Runs after both success and failure, so loading is cleared and the window navigates back
		// either way.
		m_collectButton.HideLoading();
		WindowFlow.Trigger("Back");
	}
}
