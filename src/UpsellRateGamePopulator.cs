/*
 * Drives the rate-the-game upsell. Enabling it logs an impression, then the Yes or No branch of
 * the animator leads to buttons that rate the game, open support or close. Most of these choices
 * log a tracking impression or conversion, and each closing button returns to the Map flow.
 */
using UnityEngine;
using MM.Online;
using MelriLor.Core;

public class UpsellRateGamePopulator : MonoBehaviour {
	private const string HavingFunImpression = "Rate Game Fun";
	private const string RateGameSupport = "Rate Game Support";
	private const string RateGameNoSupport = "Rate Game No Support";
	private const string Impression = "Impression";
	private const string Conversion = "Conversion";

	[SerializeField]
	private Animator m_Animator;

	void OnEnable() {
		m_Animator.SetBool("Enter", true);
		RateGame.FlagNUFSeenAgain();
		Tracking.RateGameEvent(HavingFunImpression, Impression);
	}
	void OnDisable() {
	}

	public void OnHavingFunClicked() {
		m_Animator.SetBool("Yes", true);
		Tracking.RateGameEvent(HavingFunImpression, Conversion);
		Tracking.RateGameEvent(RateGameSupport, Impression);
	}

	public void OnNotHavingFunClicked() {
		m_Animator.SetBool("No", true);
		Tracking.RateGameEvent(RateGameNoSupport, Impression);
	}

	public void OnSupportRateNowClicked() {
		Tracking.RateGameEvent(RateGameSupport, Conversion);
		RateGame.OSRateTheGame();
		Singleton<WindowFlow>.Instance.Trigger("Map");
	}

	public void OnSupportNoThanksClicked() {
		// Only this choice records the decline; it logs no tracking event.
		RateGame.FlagRateGameSupportNoThanks();
		Singleton<WindowFlow>.Instance.Trigger("Map");
	}

	public void OnNoFunRateNowClicked() {
		Tracking.RateGameEvent(RateGameNoSupport, Conversion);
		// Clears the support no-thanks flag that OnSupportNoThanksClicked sets.
		RateGame.UnflagRateGameSupportNoThanks();
		Support.LaunchCustomerSupport();
		Singleton<WindowFlow>.Instance.Trigger("Map");
	}

	public void OnNoFunNoThanksClicked() {
		Singleton<WindowFlow>.Instance.Trigger("Map");
	}
}
