/*
 * Popup shown when the player qualifies for an event reward. Its Context carries the battle count,
 * the reward, whether to exit the event afterwards and the UIEvents that can exit it.
 * PopulateReward uses the daily layout (icon, formatted value and name) when EventsService's
 * selected event is daily, and otherwise the weekly layout (a battle-count title plus an artefact
 * line or an amount-times-name line). Dismiss navigates back and, when ExitEvent is set, exits the
 * event through UIEvents.
 */
using MM;
using MelriLor.Core;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIRewardEventWindow : Window, IShowable<UIRewardEventWindow.Context>
{
	public class Context
	{
		public int BattleCount;

		public Definitions.RewardDefinition Reward;

		public bool ExitEvent;

		private UIEvents m_uiEvents;

		public Context(int battleCount, Definitions.RewardDefinition reward, UIEvents uiEvents, bool exitEvent)
		{
			BattleCount = battleCount;
			Reward = reward;
			ExitEvent = exitEvent;
			m_uiEvents = uiEvents;
		}

		/// <summary>
		/// Hands the exit to UIEvents.ExitEvent, which hides the overlay and exits the current
		/// event.
		/// </summary>
		public void EventClose()
		{
			m_uiEvents.ExitEvent();
		}
	}

	[SerializeField]
	private LocalizeText m_title;

	[Header("Daily"), SerializeField]
	private GameObject m_dailyRewardRoot;

	[SerializeField]
	private SpriteResourceLoader m_dailyIcon;

	[SerializeField]
	private Text m_dailyRewardValue;

	[SerializeField]
	private Text m_dailyRewardName;

	[Header("Weekly"), SerializeField]
	private GameObject m_weeklyRewardRoot;

	[SerializeField]
	public SpriteResourceLoader m_weeklyIcon;

	[SerializeField]
	public GameObjectResourceLoader m_artefactIcon;

	[SerializeField]
	public Text m_rewardTitle;

	[SerializeField]
	public Text m_rewardName;

	private Context m_context;

	public void Show(Context context)
	{
		m_context = context;
		PopulateReward();
	}

	private void PopulateReward()
	{
		List<RewardsManifest.Reward> list = new List<RewardsManifest.Reward>(1);
		// Only the first reward returned is used, so the list must hold at least one entry.
		GameManifest.Instance.Rewards.GetRewardSprites(m_context.Reward, ref list, false);
		RewardsManifest.Reward reward = list[0];
		// The type comes from the currently selected event, not from the context, so an event must
		// be selected when this window is shown.
		if (Singleton<EventsService>.Instance.Selected.Definition.Type == Definitions.EventDefinition.EventType.Daily)
		{
			m_title.SetKey("DAILY_EVENT_QUALIFIED");
			m_dailyRewardRoot.SetActive(true);
			m_weeklyRewardRoot.SetActive(false);
			m_dailyIcon.Resource = reward.SpriteResource;
			m_dailyRewardValue.text = LocalizationUtils.FormatThousandSeperator(reward.Value);
			m_dailyRewardName.text = Singleton<Localization>.Instance.Translate(reward.Name);
		}
		else
		{
			m_title.SetKey("WEEKLY_EVENT_QUALIFIED");
			m_dailyRewardRoot.SetActive(false);
			m_weeklyRewardRoot.SetActive(true);
			m_rewardTitle.text = Singleton<Localization>.Instance.TranslateWithParameter("WEEKLY_FINISH_BATTLES", m_context.BattleCount);
			string text = Singleton<Localization>.Instance.Translate(reward.Name);
			if (reward.Currency == RewardsManifest.CurrencyType.Artefact)
			{
				// For artefacts the sprite icon is cleared and the reward's Name is used as the
				// artefact identifier, so only the artefact icon shows.
				m_weeklyIcon.Resource = null;
				m_artefactIcon.Resource = GameManifest.Instance.Artefacts.GetResourceByIdentifier(reward.Name);
				text = Singleton<Localization>.Instance.TranslateWithParameter("WEEKLY_FINISH_REWARD", text);
			}
			else
			{
				m_weeklyIcon.Resource = reward.SpriteResource;
				m_artefactIcon.Resource = null;
				StringBuilder sharedStringBuilder = LocalizationUtils.SharedStringBuilder;
				// With Value 12500 and a translated name of Gold, this gives "12,500 x Gold" in a
				// culture that groups digits with commas.
				sharedStringBuilder.AppendFormat("{0:#,0} x {1}", reward.Value, text);
				text = Singleton<Localization>.Instance.TranslateWithParameter("WEEKLY_FINISH_REWARD", sharedStringBuilder.ToString());
			}
			m_rewardName.text = text;
		}
	}

	public void Dismiss()
	{
		WindowFlow.Trigger("Back");
		// Back is triggered before the event is exited.
		if (m_context.ExitEvent)
		{
			m_context.EventClose();
		}
	}
}
