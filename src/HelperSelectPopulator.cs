/*
 * Drives the helper-selection screen: it fills three portrait slots (stranger mercenary, friend,
 * alliance) and runs the mercenary refresh button as a small state machine. OnEnable subscribes to
 * the mercenary-changed, store-closed and video-finished events, populates the slots and calls
 * SetupNextMercRefresh, which picks an ad refresh or a premium refresh. Update redraws the button
 * every frame from m_mercRefreshState and the ad's video state. A click either shows the cached ad
 * or sends the paid request. A mercenary change records the refresh, repopulates and prepares the
 * next offer, and failures go back through SetupNextMercRefresh.
 */
using MelriLor;
using MelriLor.Advertising;
using static MelriLor.Advertising.Video;
using MelriLor.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DefsHelperType = Definitions.HelperType;

public class HelperSelectPopulator : NewMonsterSelectPopulator
{
	/// <summary>
	/// Setup and Refreshing show the button as loading, and WaitingAd hands the look over to the
	/// ad's video state.
	/// </summary>
	private enum MercRefreshState
	{
		Unavailable,
		Setup,
		ReadyPremium,
		WaitingAd,
		Refreshing
	}

	[SerializeField]
	private HelperAlliance m_helperAlliance;

	private Popup m_NameEntryPopup;

	[Header("Friend UI")]
	[SerializeField]
	private GameObject m_friendNode;

	[SerializeField]
	private GameObject m_connectNode;

	[SerializeField]
	private GameObject m_inviteNode;

	[SerializeField]
	private GameObject m_loadingFriend;

	[SerializeField]
	private FriendHelperAvatarPopulator m_friendHelperPopulator;

	[SerializeField]
	private UberButton m_mercRefreshButton;

	[SerializeField]
	private Text m_mercRefreshButtonText;

	[SerializeField]
	private GameObject m_ShareInviteButton;

	[Header("NUF")]
	[SerializeField]
	private TutorialStep m_helper;

	private Definitions.MonsterDefinition m_strangerMonster;

	private Definitions.MonsterDefinition m_friendMonster;

	private Definitions.MonsterDefinition m_allianceMonster;

	/// <summary>
	/// Read every frame by UpdateMercRefreshState and written by the setup path, the click handlers
	/// and the Invalid ad case.
	/// </summary>
	private MercRefreshState m_mercRefreshState;

	/// <summary>
	/// Set on click and passed to MercRefresh.OnMercRefresh when the mercenary changes, so it
	/// carries the kind of the most recent click.
	/// </summary>
	private MercRefresh.Type m_mercRefreshType;

	[SerializeField]
	private ButtonPricingPopulator m_refreshMercPricing;

	[SerializeField]
	private GameObject m_WatchVideoLabel;

	[SerializeField]
	private MonsterSelectContext m_monsterContext;

	/// <summary>
	/// Counts refresh offers since enable. The loading look depends on it: 1 shows Loading, and 2
	/// or more shows LoadingLightDisable.
	/// </summary>
	private int m_refreshCount;

	/// <summary>
	/// Slot indexes follow the order in which Populate hands monsters to SetMonsters: 0 stranger, 1
	/// friend, 2 alliance.
	/// </summary>
	public MonsterSelectSlot StrangerSlot
	{
		get
		{
			return m_portraitHolders[0];
		}
	}

	public MonsterSelectSlot FriendSlot
	{
		get
		{
			return m_portraitHolders[1];
		}
	}

	public MonsterSelectSlot AllianceSlot
	{
		get
		{
			return m_portraitHolders[2];
		}
	}

	private void OnEnable()
	{
		m_monsterContext.CurrentState = MonsterSelectContext.State.Helper;
		m_monsterContext.UpdateNextButton();
		m_monsterContext.UpdateSlots();
		// Read before Populate so that slot 0 shows the current mercenary.
		m_strangerMonster = Singleton<PlayerState>.Instance.Helper.CurrentMercenaryMonster;
		Singleton<PlayerState>.Instance.Helper.MercenaryChanged += OnMercenaryChanged;
		StoreScreen.StoreScreenClosed += OnStoreScreenClosed;
		m_ShareInviteButton.SetActive(true);
		Populate();
		// Reset before SetupNextMercRefresh, whose coroutine increments it in its first
		// synchronous step, so the first offer counts as 1.
		m_refreshCount = 0;
		SetupNextMercRefresh();
		MMAdvertising.VideoAdvertFinishedEvent += OnVideoFinished;
	}

	/// <summary>
	/// Everything before the yield runs inside StartCoroutine. The ad is preferred when its cap
	/// allows, and its video is cached so that Update can watch its state. Premium comes next,
	/// otherwise Unavailable. Re-enabling the stranger portrait undoes the disable done on click.
	/// </summary>
	private IEnumerator SetupNextMercRefreshProcess()
	{
		bool adCapOK = false;
		bool premiumCapOK = Singleton<MercRefresh>.Instance.CanRefreshPremium();
		adCapOK = Singleton<MercRefresh>.Instance.CanRefreshAd();
		if (adCapOK)
		{
			SceneSingleton<MMAdvertising>.Instance.CacheVideo(MMAdDefinition.MercRefreshAd);
			m_mercRefreshState = MercRefreshState.WaitingAd;
			m_refreshCount++;
		}
		else if (premiumCapOK)
		{
			m_mercRefreshState = MercRefreshState.ReadyPremium;
			m_refreshCount++;
		}
		else
		{
			m_mercRefreshState = MercRefreshState.Unavailable;
		}
		// Unity's bool conversion is false for a null or destroyed object.
		if ((bool)StrangerSlot.Portrait)
		{
			StrangerSlot.Portrait.Disabled = false;
		}
		yield return 0;
	}

	/// <summary>
	/// When NUF.MercRefreshEnabled is false, the state is left as it was. In Setup, pricing and the
	/// button are redrawn at once so they show loading while the coroutine decides.
	/// </summary>
	private void SetupNextMercRefresh()
	{
		if (NUF.MercRefreshEnabled())
		{
			if (!Singleton<MercRefresh>.Instance.CanRefresh())
			{
				m_mercRefreshState = MercRefreshState.Unavailable;
				return;
			}
			m_mercRefreshState = MercRefreshState.Setup;
			UpdateMercRefreshPricing();
			UpdateMercRefreshState();
			StartCoroutine(SetupNextMercRefreshProcess());
		}
	}

	private void OnStoreScreenClosed()
	{
		// The store event is static, so setup runs only while this screen is active.
		if (base.isActiveAndEnabled)
		{
			SetupNextMercRefresh();
		}
	}

	/// <summary>
	/// Removes every handler added in OnEnable, so the static events stop calling into a disabled
	/// screen.
	/// </summary>
	private void OnDisable()
	{
		Singleton<PlayerState>.Instance.Helper.MercenaryChanged -= OnMercenaryChanged;
		StoreScreen.StoreScreenClosed -= OnStoreScreenClosed;
		m_ShareInviteButton.SetActive(false);
		MMAdvertising.VideoAdvertFinishedEvent -= OnVideoFinished;
	}

	/// <summary>
	/// Hides the base Populate. The list always has three entries, and any of them may be null. The
	/// tutorial step runs at most once, guarded by Executed, before the collection is built.
	/// </summary>
	private new void Populate()
	{
		List<Definitions.MonsterDefinition> monsters = new List<Definitions.MonsterDefinition>(3);
		monsters.Add(m_strangerMonster);
		monsters.Add(m_friendMonster);
		monsters.Add(m_allianceMonster);
		m_context.SetMonsters(monsters);
		if (IsOnHelperNode() && !m_helper.Executed)
		{
			TutorialManager.ExecuteStep(m_helper);
		}
		m_context.PopulateCollection();
	}

	/// <summary>
	/// All four friend nodes are hidden first, and then at most one is shown for the state. An
	/// available friend is tagged with the Friend helper type and placed in slot 1. The alliance
	/// helper is fetched again when none is stored or when the alliance slot is occupied.
	/// </summary>
	public void RefreshFriendHelper()
	{
		HelperState.State friendHelperState = HelperState.GetFriendHelperState();
		m_connectNode.SetActive(false);
		m_inviteNode.SetActive(false);
		m_friendNode.SetActive(false);
		m_loadingFriend.SetActive(false);
		switch (friendHelperState)
		{
		case HelperState.State.LoginRequired:
			m_connectNode.SetActive(true);
			break;
		case HelperState.State.InviteRequired:
		case HelperState.State.InviteOrWaitRequired:
		{
			m_inviteNode.SetActive(true);
			break;
		}
		case HelperState.State.FriendAvailable:
		{
			m_friendNode.SetActive(true);
			FriendMonster helper = Singleton<PlayerState>.Instance.Helper.CurrentSocialMonster;
			m_friendMonster = helper.Monster;
			m_friendMonster.HelperType = DefsHelperType.Friend;
			FriendSlot.SetMonster(CreatePortrait(FriendSlot, m_friendMonster));
			m_friendHelperPopulator.Populate(helper);
			break;
		}
		case HelperState.State.SyncRequired:
			m_loadingFriend.SetActive(true);
			break;
		}
		if (m_allianceMonster == null || !AllianceSlot.Empty)
		{
			m_allianceMonster = m_helperAlliance.RefreshFriendHelper();
			Populate();
		}
	}

	/// <summary>
	/// Shows loading for both the friend area and the alliance.
	/// </summary>
	public void ShowFriendLoading()
	{
		m_friendNode.SetActive(false);
		m_connectNode.SetActive(false);
		m_inviteNode.SetActive(false);
		m_loadingFriend.SetActive(true);
		m_helperAlliance.ShowLoading();
	}

	private void Update()
	{
		UpdateMercRefreshState();
	}

	/// <summary>
	/// Priority: the button is hidden when refresh is disabled, and made inactive once any monster
	/// is selected. Otherwise it is drawn by state, and "REFRESH" is replaced by "BOOST_MAX" only
	/// in Unavailable.
	/// </summary>
	private void UpdateMercRefreshState()
	{
		if ((bool)m_mercRefreshButton)
		{
			if (!NUF.MercRefreshEnabled())
			{
				m_mercRefreshButton.gameObject.SetActive(false);
				return;
			}
			m_mercRefreshButton.gameObject.SetActive(true);
			if (m_context.SelectedMonsters.Count > 0)
			{
				m_refreshMercPricing.gameObject.SetActive(false);
				m_mercRefreshButton.ButtonState = ButtonType.Inactive;
				m_WatchVideoLabel.SetActive(false);
				return;
			}
			m_mercRefreshButtonText.SetText("REFRESH");
			switch (m_mercRefreshState)
			{
			case MercRefreshState.Unavailable:
				m_refreshMercPricing.gameObject.SetActive(false);
				m_WatchVideoLabel.SetActive(false);
				m_mercRefreshButton.ButtonState = ButtonType.Inactive;
				m_mercRefreshButtonText.SetText("BOOST_MAX");
				break;
			case MercRefreshState.Refreshing:
				m_refreshMercPricing.gameObject.SetActive(false);
				m_WatchVideoLabel.SetActive(false);
				m_mercRefreshButton.ButtonState = ButtonType.Loading;
				break;
			case MercRefreshState.Setup:
				m_refreshMercPricing.gameObject.SetActive(false);
				m_WatchVideoLabel.SetActive(false);
				m_mercRefreshButton.ButtonState = ButtonType.Loading;
				break;
			case MercRefreshState.WaitingAd:
			{
				ButtonType buttonState = ButtonType.Inactive;
				AdState videoState = SceneSingleton<MMAdvertising>.Instance.GetVideoState();
				switch (videoState)
				{
				case AdState.Loading:
					// For example, on the first offer (count 1) it shows Loading. After one
					// refresh the count is 2, giving LoadingLightDisable.
					buttonState = ((m_refreshCount <= 1) ? ButtonType.Loading : ButtonType.LoadingLightDisable);
					break;
				case AdState.Ready:
					buttonState = ButtonType.Normal;
					break;
				case AdState.Invalid:
					buttonState = ButtonType.Inactive;
					// An invalid ad falls back to premium when its cap allows, and the next frame
					// draws ReadyPremium.
					m_mercRefreshState = ((!Singleton<MercRefresh>.Instance.CanRefreshPremium()) ? MercRefreshState.Unavailable : MercRefreshState.ReadyPremium);
					if ((bool)StrangerSlot.Portrait)
					{
						StrangerSlot.Portrait.Disabled = false;
					}
					break;
				case AdState.Finished:
					// A finished video sets up the next offer, and this frame keeps the Inactive
					// look.
					SetupNextMercRefresh();
					break;
				default:
					buttonState = ButtonType.Inactive;
					break;
				}
				m_refreshMercPricing.gameObject.SetActive(false);
				m_WatchVideoLabel.SetActive(videoState == AdState.Ready);
				m_mercRefreshButton.ButtonState = buttonState;
				break;
			}
			case MercRefreshState.ReadyPremium:
				m_refreshMercPricing.gameObject.SetActive(true);
				m_WatchVideoLabel.SetActive(false);
				m_mercRefreshButton.ButtonState = ButtonType.Normal;
				break;
			}
		}
	}

	/// <summary>
	/// Records the refresh with the type from the last click, then shows the new mercenary and
	/// prepares the next offer.
	/// </summary>
	private void OnMercenaryChanged(Definitions.MonsterDefinition fromDef, Definitions.MonsterDefinition toDef)
	{
		m_strangerMonster = toDef;
		Singleton<MercRefresh>.Instance.OnMercRefresh(m_mercRefreshType);
		Populate();
		SetupNextMercRefresh();
	}

	/// <summary>
	/// A single unit priced under "refresh_merc".
	/// </summary>
	private void UpdateMercRefreshPricing()
	{
		m_refreshMercPricing.PricingButtonType = ButtonType.Normal;
		m_refreshMercPricing.PriceType = "refresh_merc";
		m_refreshMercPricing.PriceQuantity = 1;
	}

	/// <summary>
	/// The stranger portrait is disabled at once and re-enabled by the setup coroutine or the
	/// Invalid ad case. A premium click the player can't afford opens the Store with OutOfResource.
	/// Closing the store re-runs setup through OnStoreScreenClosed.
	/// </summary>
	public void RefreshMercMonsterClicked()
	{
		bool readyPremium = false;
		readyPremium = (m_mercRefreshState == MercRefreshState.ReadyPremium);
		StrangerSlot.Portrait.Disabled = true;
		if (readyPremium)
		{
			if (m_refreshMercPricing.RequiresPremiumCurrency && !m_refreshMercPricing.CanAfford)
			{
				StoreScreenContext param = new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.OutOfResource);
				Singleton<WindowFlow>.Instance.Trigger("Store", param);
			}
			else
			{
				m_mercRefreshState = MercRefreshState.Refreshing;
				m_mercRefreshType = MercRefresh.Type.Premium;
				StartCoroutine(RefreshMercMonsterPremium());
			}
		}
		else
		{
			m_mercRefreshType = MercRefresh.Type.Ad;
			TrackingPreviousScreen.PreviousAction = TrackingPreviousScreen.PreviousActionEnum.MercRefresh;
			Tracking.IVIView("MercRefresh");
			StartCoroutine(RefreshMercMonsterInitiateAd());
		}
	}

	/// <summary>
	/// The state becomes Refreshing before the video is shown, and the result returns through
	/// OnVideoFinished.
	/// </summary>
	private IEnumerator RefreshMercMonsterInitiateAd()
	{
		if (SceneSingleton<MMAdvertising>.Instance.IsVideoAvailable())
		{
			m_mercRefreshState = MercRefreshState.Refreshing;
			SceneSingleton<MMAdvertising>.Instance.ShowVideo(MMAdDefinition.MercRefreshAd);
		}
		yield break;
	}

	/// <summary>
	/// Only failure is handled here: the error popup is awaited, then setup runs again.
	/// </summary>
	private IEnumerator RefreshMercMonsterPremium()
	{
		MM.Online.Requests.MercenaryPaidRefresh request = MM.Online.Requests.Friend.PaidRefreshMercenary();
		yield return request;
		if (!request.IsSuccessful)
		{
			yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(request);
			SetupNextMercRefresh();
		}
	}

	/// <summary>
	/// A failed claim re-runs setup without showing an error popup.
	/// </summary>
	private IEnumerator RefreshMercMonsterAd()
	{
		MM.Online.Requests.IncentivisedReward.RefreshMercenarySlot request = MM.Online.Requests.IncentivisedReward.ClaimRefreshMercenary();
		yield return request;
		if (!request.IsSuccessful)
		{
			SetupNextMercRefresh();
		}
	}

	/// <summary>
	/// The event is static and shared by all ads, so only MercRefresh rewards are handled.
	/// </summary>
	private void OnVideoFinished(bool successful, MMAdDefinition def)
	{
		if (def.rewardType == MMAdDefinition.RewardType.MercRefresh)
		{
			if (successful)
			{
				StartCoroutine(RefreshMercMonsterAd());
			}
			else
			{
				SetupNextMercRefresh();
			}
		}
	}

	private bool IsOnHelperNode()
	{
		return NUF.FifthBattle();
	}
}
