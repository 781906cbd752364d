/*
 * Shows the player's alliance level, XP and faction art, and offers three currency contributions
 * that buy alliance XP. While enabled, a single loop repopulates the screen, waits for the credits
 * reset timer to run out, asks the server for fresh leveling costs, and starts over. Server costs
 * and reward rates are copied from player state into the pricing definitions and cached fields.
 * Each contribution button then shows its price and the XP it grants. A successful purchase
 * repopulates the screen and plays a celebration animation, and the contributors button fetches
 * the XP leaderboard before opening its popup.
 */
using MM.Online;
using MM.Online.Models;
using MM.Online.Requests;
using MelriLor.Core;
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class AllianceContributionsScreen : MonoBehaviour
{
	[SerializeField]
	private Window m_allianceWindow;

	[Header("UI")]
	[SerializeField]
	private Text m_allianceLevel;

	[SerializeField]
	private Text m_syndicateName;

	[SerializeField]
	private Text m_allianceExperience;

	[SerializeField]
	private Slider m_allianceExpBar;

	[SerializeField]
	private ElementalColouring m_elementalColouring;

	[SerializeField]
	private SpriteResourceLoader[] m_banners;

	[SerializeField]
	private Animator m_animator;

	[Header("NextPerkUI")]
	[SerializeField]
	private AlliancePerkUnlockPopulator m_nextPerk;

	[Header("Populator")]
	[SerializeField]
	private AllianceContributorsPopulator m_contributorsPopulator;

	[SerializeField]
	private UberButton m_contributorsButton;

	[Header("ContributionButtons")]
	[SerializeField]
	private ButtonPricingPopulator m_creditsButton;

	[SerializeField]
	private ButtonPricingPopulator m_arcButton;

	[SerializeField]
	private ButtonPricingPopulator m_obsidianButton;

	[Header("ContributionText")]
	[SerializeField]
	private Text m_creditsButtonText;

	[SerializeField]
	private Text m_arcButtonText;

	[SerializeField]
	private Text m_obsidianButtonText;

	[Header("Wicked Timers")]
	[SerializeField]
	private TextTimer m_creditsTimer;

	[Header("Popups")]
	[SerializeField]
	private AlliancePerkPopup m_perkPopup;

	[Header("NUF")]
	[SerializeField]
	private TutorialStep m_stepSyndicateContributions;

	/// <summary>
	/// The pricing definitions are looked up again on each enable. UpdateButtons then overwrites
	/// their cost fields with the server's current values.
	/// </summary>
	private Definitions.PricingDefinition m_creditsPrice;

	private Definitions.PricingDefinition m_arcPrice;

	private Definitions.PricingDefinition m_obsidianPrice;

	/// <summary>
	/// Cached by UpdateButtons and read by the WaitForTimer condition, so the loop cannot move on
	/// until a populate has stored costs with a reset date.
	/// </summary>
	private AllianceLevelingState.AllianceLevelingCosts costs;

	private AllianceLevelingState.AllianceLevelingRewards rewards;

	private void OnEnable()
	{
		PricingDatabase pricingDatabase = PricingDatabase.Instance;
		m_creditsPrice = pricingDatabase.GetDefinition("alliance_contribution_credits");
		m_arcPrice = pricingDatabase.GetDefinition("alliance_contribution_arc");
		m_obsidianPrice = pricingDatabase.GetDefinition("alliance_contribution_obsidian");
		// The coroutine is started by name so that the name-based StopCoroutine in OnDisable can
		// stop it.
		StartCoroutine("WaitForTimer");
	}

	private void OnDisable()
	{
		StopCoroutine("WaitForTimer");
	}

	private IEnumerator WaitForTimer()
	{
		while (true)
		{
			// Populate runs first, which sets m_creditsTimer.Expires from the cached costs. Only
			// after that is the timer's Finished state meaningful for the wait below.
			yield return StartCoroutine(PopulateScreen());
			// Waits until the reset time has passed and a reset date is known. A missing reset
			// date keeps the loop waiting here indefinitely.
			yield return new WaitWhile(() => !m_creditsTimer.Finished || !costs.ResetDateTime.HasValue);
			// After the refetch, the loop goes back to PopulateScreen so the new costs reach the
			// buttons.
			yield return StartCoroutine(RefreshData());
		}
	}

	private IEnumerator RefreshData()
	{
		// The request blocker covers the screen while the leveling costs are fetched.
		SceneSingleton<RequestBlockerScreen>.Instance.Show();
		FetchAllianceXPCostsRequest request = AllianceRequest.FetchXPLevelingCosts();
		yield return request;
		SceneSingleton<RequestBlockerScreen>.Instance.Hide();
	}

	private IEnumerator PopulateScreen()
	{
		// Errors are logged rather than propagated out of the coroutine.
		try
		{
			Alliance alliance = Singleton<PlayerState>.Instance.Alliance.Alliance;
			Text allianceLevel = m_allianceLevel;
			int level = alliance.Level;
			allianceLevel.text = level.ToString();
			m_syndicateName.text = alliance.Name;
			int allianceXP = alliance.Exp;
			int xp = AllianceDatabase.Instance.GetLevel(alliance.Level).XP;
			// At max level the XP text reads SYN_MAXED; otherwise it shows current and required XP
			// separated by a slash.
			if (alliance.AtMaxLevel)
			{
				m_allianceExperience.text = Singleton<Localization>.Instance.Translate("SYN_MAXED");
			}
			else
			{
				string allianceXPText = LocalizationUtils.FormatThousandSeperator(allianceXP);
				string levelXPText = LocalizationUtils.FormatThousandSeperator(xp);
				StringBuilder sharedStringBuilder = LocalizationUtils.SharedStringBuilder;
				sharedStringBuilder.AppendFormat("{0} / {1}<size=10>XP</size>", allianceXPText, levelXPText);
				m_allianceExperience.text = sharedStringBuilder.ToString();
			}
			// The bar is current XP over the XP value for the current level, e.g. 1500 of 3000
			// gives 0.5.
			m_allianceExpBar.value = (float)allianceXP / (float)xp;
			// The faction enum's integer value indexes the hub's faction-to-element mapping.
			m_elementalColouring.CurrentElement = AllianceHUBScreen.FactionMappings[(int)alliance.FactionType];
			SpriteResource factionBannerSprite = GameManifest.Instance.GenericGraphicsManifest.GetFactionBannerSprite(alliance.FactionType);
			for (int i = 0; i < m_banners.Length; i++)
			{
				m_banners[i].Resource = factionBannerSprite;
			}
			TutorialManager.ExecuteStepOnce(m_stepSyndicateContributions);
			m_stepSyndicateContributions.ExecutedOnce = true;
			UpdateNextPerk();
			UpdateButtons();
		}
		catch (Exception ex)
		{
			MelriLor.Core.Log.Error(ex.ToString());
		}
		yield break;
	}

	private void UpdateButtons()
	{
		// Nullable costs fall back to 0 below, so a missing value leads to zero XP and a hidden
		// button.
		costs = Singleton<PlayerState>.Instance.Alliance.AllianceLeveling.Costs;
		rewards = Singleton<PlayerState>.Instance.Alliance.AllianceLeveling.Rewards;
		m_creditsTimer.Expires = costs.ResetDateTime.GetValueOrDefault();
		m_creditsTimer.gameObject.SetActive(!m_creditsTimer.Finished);
		int softCurrencyCost = costs.SoftCurrencyCost.GetValueOrDefault();
		int allianceCurrencyCost = costs.AllianceCurrencyCost.GetValueOrDefault();
		int premiumCurrencyCost = costs.PremiumCurrencyCost.GetValueOrDefault();
		int premiumCurrencyValue = costs.PremiumCurrencyValue.GetValueOrDefault();
		int softCurrencyValue = costs.SoftCurrencyValue.GetValueOrDefault();
		int allianceCurrencyValue = costs.AllianceCurrencyValue.GetValueOrDefault();
		// Costs are written into the pricing definitions before each UpdateButton calls
		// RefreshPricing, and the click handlers later send these same amounts as the expected
		// cost.
		m_creditsPrice.SoftCurrency = softCurrencyCost;
		m_arcPrice.AllianceCurrency = allianceCurrencyCost;
		m_obsidianPrice.PremiumCurrency = premiumCurrencyCost;
		// XP per contribution is rate times value, e.g. a rate of 2 with a value of 500 gives 1000
		// XP.
		float softCurrencyXP = rewards.SoftXPRate * softCurrencyValue;
		float allianceCurrencyXP = rewards.AllianceXPRate * allianceCurrencyValue;
		float premiumCurrencyXP = rewards.PremiumXPRate * premiumCurrencyValue;
		UpdateButton(softCurrencyXP, m_creditsButton, m_creditsButtonText);
		UpdateButton(allianceCurrencyXP, m_arcButton, m_arcButtonText);
		UpdateButton(premiumCurrencyXP, m_obsidianButton, m_obsidianButtonText);
	}

	private void UpdateNextPerk()
	{
		m_nextPerk.ShowNextUnlock();
	}

	private void UpdateButton(float currency, ButtonPricingPopulator button, Text text)
	{
		Alliance alliance = Singleton<PlayerState>.Instance.Alliance.Alliance;
		// A button whose XP is approximately zero, or any button at max alliance level, is hidden,
		// made inactive and labelled SYN_MAXED.
		if (Mathf.Approximately(currency, 0f) || alliance.AtMaxLevel)
		{
			button.gameObject.SetActive(value: false);
			button.UberButton.ButtonState = ButtonType.Inactive;
			text.SetText("SYN_MAXED");
			return;
		}
		button.gameObject.SetActive(value: true);
		button.RefreshPricing();
		// The cast drops any fraction, so 1000.7 XP displays as 1000.
		string xpText = LocalizationUtils.FormatThousandSeperator((long)currency);
		text.SetText("SYN_GIVE", xpText);
	}

	public void OnCreditsClicked()
	{
		StartCoroutine(BuyAllianceXP(Definitions.CurrencyType.Soft, m_creditsPrice.SoftCurrency, m_creditsButton.UberButton));
	}

	public void OnArcClicked()
	{
		StartCoroutine(BuyAllianceXP(Definitions.CurrencyType.Alliance, m_arcPrice.AllianceCurrency, m_arcButton.UberButton));
	}

	public void OnObsidianCLicked()
	{
		// A player who cannot afford the premium price is sent to the store with an
		// out-of-resource context, and no request is made.
		if (m_obsidianButton.RequiresPremiumCurrency && !m_obsidianButton.CanAfford)
		{
			StoreScreenContext storeContext = new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.OutOfResource);
			Singleton<WindowFlow>.Instance.Trigger("Store", storeContext);
		}
		else
		{
			StartCoroutine(BuyAllianceXP(Definitions.CurrencyType.Premium, m_obsidianPrice.PremiumCurrency, m_obsidianButton.UberButton));
		}
	}

	/// <summary>
	/// Sends the price the player was shown as the expected cost. Only success refreshes the screen
	/// and plays the celebration; on failure the button just stops loading.
	/// </summary>
	private IEnumerator BuyAllianceXP(Definitions.CurrencyType currency, int expectedCost, UberButton button)
	{
		button.ShowLoading();
		BuyAllianceXPRequest request = AllianceRequest.BuyAllianceXP(currency, expectedCost);
		yield return request;
		button.HideLoading();
		if (request.IsSuccessful)
		{
			MM.Log.DebugGreen("Successfully donated some stuff. Nice!");
			StartCoroutine(PopulateScreen());
			m_animator.SetTrigger("Celebration");
		}
	}

	public void ShownContributors()
	{
		StartCoroutine(GetContributors());
	}

	/// <summary>
	/// The button shows a loading state during the leaderboard fetch. The popup animation is
	/// triggered once the request ends, whatever its outcome.
	/// </summary>
	public IEnumerator GetContributors()
	{
		AllianceXPLeaderboardRequest contributorsRequest = AllianceRequest.AllianceXPLeaderboardFetch();
		m_contributorsButton.ButtonState = ButtonType.Loading;
		yield return contributorsRequest;
		m_contributorsButton.ButtonState = ButtonType.Normal;
		m_animator.SetTrigger("ContributorsPopupOpen");
	}
}
