/*
 * Presents granted rewards in a carousel. The title depends on the reward source, and the popup
 * holds a modal back-button lock from Show until Close.
 */
using static MM.Online.Services;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public partial class RewardCarouselPopup : Window, IShowable<RewardContext>
{
	[SerializeField]
	private LocalizeText m_title;
	[SerializeField]
	private Carousel m_carousel;
	[SerializeField]
	private Text m_itemValue;
	[SerializeField]
	private UberButton m_button;
	private class RewardItem
	{
		public RewardsManifest.Reward Reward;

		public string MonsterID;

		public string ArtefactID;
	}

	[SerializeField]
	private float m_delay = 0.5f;

	private bool m_doneClicked;

	public void Show(RewardContext context)
	{
		// The modal lock set here is released only in Close, which also steps the window flow
		// back.
		Singleton<BackButtonHandler>.Instance.ModalLock = true;
		// Rewards from the IVI source get the free-gift title; every other source gets the gacha
		// surplus title.
		if (context.Source == TrackingCurrencyGainedSource.IVI)
		{
			m_title.SetKey("IAP_FREE_GIFT");
		}
		else
		{
			m_title.SetKey("GACHA_SURPLUS_REWARDS");
		}
		// The button starts inactive and the item value hidden before CollectRewards runs.
		m_button.ButtonState = ButtonType.Inactive;
		m_itemValue.gameObject.SetActive(value: false);
		StartCoroutine(CollectRewards(context));
	}

	private void Close()
	{
		Singleton<BackButtonHandler>.Instance.ModalLock = false;
		WindowFlow.Trigger("Back");
	}

	public void DoneClicked()
	{
		// Only records the click in m_doneClicked; closing happens through Close.
		m_doneClicked = true;
	}
}
