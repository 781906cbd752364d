/*
 * Runs the surplus gacha popup. It waits for summon clicks, plays free or paid surplus pulls, and
 * shows each pull's rewards in the reward carousel before continuing. After each pull it
 * repopulates the timer and price, and it closes once the player can no longer afford a pull.
 * Wallet visuals are held back while a pull and its carousel are in progress.
 */
using MM.Online.Requests;
using MelriLor.Core;
using System.Collections;
using UnityEngine;

public class SurplusRewardPopup : Window, IShowable
{
	[SerializeField]
	private TextTimer m_nextFreeTimer;

	[SerializeField]
	private GameObject m_timerContainer;

	[SerializeField]
	private ButtonPricingPopulator m_gachaPricing;

	[SerializeField]
	private LocalizeText m_buttonText;

	[SerializeField]
	private GameObject m_freeTimerContainer;

	[SerializeField]
	private GameObject m_earnedFromContainer;

	private PlayerState m_playerState;

	private bool m_buttonClicked;

	public void Show()
	{
		Singleton<BackButtonHandler>.Instance.ModalLock = true;
		m_playerState = Singleton<PlayerState>.Instance;
		StartCoroutine(DoSurplusRewards());
	}

	private void Close()
	{
		Singleton<BackButtonHandler>.Instance.ModalLock = false;
		WindowFlow.Trigger("Back");
	}

	/// <summary>
	/// A free pull plays once per click. A paid pull keeps repeating without further clicks while
	/// the player can afford it. After either, the popup waits for another click if a pull is still
	/// affordable, and closes if not.
	/// </summary>
	private IEnumerator DoSurplusRewards()
	{
		Populate();
		do
		{
			m_buttonClicked = false;
			yield return new WaitUntil(() => m_buttonClicked);
			m_buttonClicked = false;
			// The free state is captured before the pull, because playing resets the timer and
			// Populate would otherwise change it.
			bool wasFree = m_nextFreeTimer.Finished;
			do
			{
				yield return PlaySurplusGacha();
				Populate();
			}
			while (!wasFree && m_gachaPricing.CanAfford);
		}
		while (m_gachaPricing.CanAfford);
		Close();
	}

	private void Populate()
	{
		// The timer runs to the next free surplus play. The containers switch between the free
		// view and the countdown view.
		m_nextFreeTimer.Expires = m_playerState.Gacha.NextSurplusFreePlay;
		m_timerContainer.SetActive(!m_nextFreeTimer.Finished);
		m_freeTimerContainer.SetActive(m_nextFreeTimer.Finished);
		m_earnedFromContainer.SetActive(!m_nextFreeTimer.Finished);
		UpdatePrice();
	}

	public void OnSummonClicked()
	{
		m_buttonClicked = true;
	}

	private IEnumerator PlaySurplusGacha()
	{
		// Visual currency updates stay blocked through the request, the carousel and any error
		// popup, and are re-enabled on both paths at the end.
		Singleton<PlayerState>.Instance.Wallet.BlockVisualCurrencyUpdate = true;
		m_gachaPricing.UberButton.ShowLoading();
		bool free = m_nextFreeTimer.Finished;
		Gacha.PlaySocialRequest request = Gacha.SurplusGacha(free);
		yield return request;
		if (request.IsSuccessful)
		{
			if (request.Rewards != null && request.Rewards.Count > 0)
			{
				RewardContext context = new RewardContext(request.Rewards, TrackingCurrencyGainedSource.SurplusGacha);
				// Waits first until the flow has actually entered the carousel state, then until
				// that state exits, so the next pull cannot start while rewards are still being
				// shown.
				State s = WindowFlow.Trigger("RewardCarousel", context);
				State sw = s;
				yield return new WaitUntil(() => WindowFlow.ActiveState == sw);
				yield return new WaitUntil(() => s.StateHasExited);
			}
		}
		else
		{
			// On failure, the error popup is shown and awaited before the button loading ends.
			yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(request);
		}
		m_gachaPricing.UberButton.HideLoading();
		Singleton<PlayerState>.Instance.Wallet.BlockVisualCurrencyUpdate = false;
	}

	private void UpdatePrice()
	{
		bool free = m_nextFreeTimer.Finished;
		m_gachaPricing.gameObject.SetActive(free);
		// A free pull is priced at quantity 0 and a paid one at quantity 1.
		m_gachaPricing.PriceQuantity = (free ? 0 : 1);
		// The button text parameter is 1 when the pull is free, and otherwise the number of pulls
		// the player can afford.
		m_buttonText.Parameters = new object[1]
		{
			free ? 1 : m_gachaPricing.CanAffordCount
		};
		m_buttonText.OnLocalize();
	}
}
