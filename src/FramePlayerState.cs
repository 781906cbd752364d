/*
 * Keeps the top-frame HUD in step with player state: the helper monster's portrait, the player
 * name with a VIP tag and ID line, whether the hamburger, player-info button and badge nodes
 * respond, and the free-gift badge animation with its countdown label. OnEnable caches the
 * PlayerState singleton, subscribes to inventory, subscription, post-game, boost-lock and advert
 * events, and runs a first refresh; OnDisable removes the same handlers. The badge is refreshed by
 * advert events and by a poll in Update about every three seconds, and m_lastFreeGiftState lets it
 * touch the animator only when the gift state changes.
 */
using System;
using System.Collections;
using MM.Online;
using Definitions;
using MelriLor.Core;

public class FramePlayerState : MelriLor.Core.SceneSingleton<FramePlayerState>
{
	[UnityEngine.SerializeField]
	private GameObjectResourceLoader m_avatarPortraitLoader;
	[UnityEngine.SerializeField]
	private UberButton m_HamburgerButton;
    [UnityEngine.SerializeField]
    private UberButton m_IAPButton;

    [UnityEngine.SerializeField]
    private UnityEngine.UI.Button m_playerInfoButton;

    [UnityEngine.SerializeField]
    public UIChatButton ChatButton;
    
    [UnityEngine.SerializeField]
    private System.Collections.Generic.List<UnityEngine.GameObject> m_BadgeNodes;
    
    [UnityEngine.SerializeField]
    private UnityEngine.Animator m_Animator;

    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text m_freeGiftTimerText;

    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_deliveryReadyBadge;

    [UnityEngine.SerializeField]
    private MelriLor.UI.SmartText m_playerName;

    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text m_fenbelioID;

	/// <summary>
	/// Cached in OnEnable; Refresh, UpdateInventory and UpdatePlayerName read it directly, so they
	/// need PlayerState to have existed when the component was enabled.
	/// </summary>
	private PlayerState m_state;

    /// <summary>
    /// Last alias read from the user service; it also seeds the rename popup's default text.
    /// </summary>
    private string m_playerAlias = string.Empty;

    /// <summary>
    /// Seconds built up since the last polled badge refresh in Update.
    /// </summary>
    private float secondsPassed;
    /// <summary>
    /// Whole seconds last written to the timer label; the computed value is never negative, so
    /// starting at -1 makes the first Waiting pass always write the label.
    /// </summary>
    private int m_freeGiftSecondsRemaining = -1;
    /// <summary>
    /// Gift state seen by the previous UpdateIVIBadge call; GetFreeGiftState never returns Unknown,
    /// so resetting to it forces the next call to set the animator bools.
    /// </summary>
    private FreeGiftState m_lastFreeGiftState = FreeGiftState.Unknown;

    /// <summary>
    /// Animator bool parameter names; UpdateIVIBadge sets them so at most one of the two is true.
    /// </summary>
    private const string GiftPending = "GiftPending";
    private const string GiftReady = "GiftReady";
    private System.Text.StringBuilder m_strBuilder = new System.Text.StringBuilder();

    private void OnEnable() 
    { 
        m_state = PlayerState.Instance;
        // Reset so the first badge refresh after re-enabling rewrites the animator even if the
        // gift state is the same as before the disable.
        m_lastFreeGiftState = FreeGiftState.Unknown;

        if (m_state)
        {
            // These handlers are attached only when PlayerState exists, and OnDisable detaches
            // them under the same check.
            m_state.Inventory.InventoryUpdated += UpdateInventory;
            m_state.Subscription.StateRefreshed += UpdateSubscription;

            Refresh();

            // Asking for true still leaves the hamburger inactive until the node check in
            // EnableHamburger passes.
            EnableHamburger(true);

            // disable the IAP button if we're locked or unlocked and IAP is disabled
            m_IAPButton.ButtonState = NUF.IAPEnabled() ? ButtonType.Normal : ButtonType.Inactive;
        }

        // These static events are subscribed whether or not PlayerState exists, and OnDisable
        // removes them unconditionally.
        PostGamePopulator.PostGameEnter += OnPostGameEnter;
        PostGamePopulator.PostGameExit += OnPostGameExit;

        BoostMonstersScreen.MonstersBoostLock += OnMonsterBoostLockChange;

        // If an iVi becomes available, or if one finishes we need to update the UI to reflect that
        MMAdvertising.VideoAdvertReadyEvent += UpdateIVIBadge;
        MMAdvertising.VideoAdvertFinishedEvent += OnIVIFinished;
        MMAdvertising.CachePlacementEvent += OnPlacementCached;

        // Ensure the gacha's been cached
        SceneSingleton<MMAdvertising>.Instance.CacheVideo(MMAdDefinition.GachaIVIAd);
    }

    private void OnDisable()
    {
        // Uses the instance cached in OnEnable, so handlers are detached from the same object they
        // were attached to, even if PlayerState.Instance now refers elsewhere.
        if (m_state)
        {
            m_state.Inventory.InventoryUpdated -= UpdateInventory;
            m_state.Subscription.StateRefreshed -= UpdateSubscription;
        }

        PostGamePopulator.PostGameEnter -= OnPostGameEnter;
        PostGamePopulator.PostGameExit -= OnPostGameExit;

        MMAdvertising.VideoAdvertReadyEvent -= UpdateIVIBadge;
        MMAdvertising.VideoAdvertFinishedEvent -= OnIVIFinished;
        MMAdvertising.CachePlacementEvent -= OnPlacementCached;

        BoostMonstersScreen.MonstersBoostLock -= OnMonsterBoostLockChange;
    }
    
    public bool HamburgerEnabled()
    {
        // Only Inactive counts as disabled; any other button state reports true.
        return m_HamburgerButton.ButtonState != ButtonType.Inactive;
    }
    
    public void EnableHamburger(bool enable)
    {
        // prevents user from accessing the hamburger until it's been unlocked
    	if (NUF.NodeCompleted(3) == false)
    	{
    		// Overrides the caller, so OnPostGameExit or a released boost lock cannot turn the
    		// menu on before node 3 is completed.
    		enable = false;
    	}
    	
        // Hamburger, player-info button and every badge node share one flag, so they are always
        // enabled or disabled together.
        m_HamburgerButton.ButtonState = enable ? ButtonType.Normal : ButtonType.Inactive;
        m_playerInfoButton.interactable = enable;
    
        m_BadgeNodes.ForEach(t => t.SetActive(enable));
    }
    
    private void OnPostGameEnter()
    {
        EnableHamburger(false);
    }
    
    private void OnPostGameExit()
    {
        EnableHamburger(true);
    }

    void OnMonsterBoostLockChange(bool boostLocked)
    {
        // A boost lock disables the menu; releasing it asks to enable it, still subject to the
        // node check.
        EnableHamburger(!boostLocked);
    }
    
    public void Refresh()
    {
        // Public entry point that redraws portrait, gift badge and name from current state.
        UpdateInventory();
        UpdateIVIBadge();
        UpdatePlayerName();
    }

    private void UpdatePlayerName()
    {       
        // The service lookup may give null, and then both labels are cleared below.
        MelriLor.FenbeLio.Services.UserService userService = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.UserService>();

        if (userService != null && userService.CurrentUser != null)
        {
            m_playerAlias = userService.CurrentUser.Name;
            bool subscriptionActive = m_state.Subscription.SubscriptionActive;
            // Subscribers get an inline image tag after the alias, so alias "Abc" becomes
            // "Abc<img=vip/>"; UpdateSubscription reruns this whenever the subscription state
            // refreshes.
            m_playerName.text = subscriptionActive ? string.Format("{0}<img=vip/>", m_playerAlias) : m_playerAlias;

            // The ID line is the localized FENBELIO_ID string with the user's ID passed as its
            // parameter.
            m_fenbelioID.text = MelriLor.Core.Singleton<Localization>.Instance.TranslateWithParameter("FENBELIO_ID", userService.CurrentUser.FenbeLioID);
        }
        else
        {
            m_playerName.text = string.Empty;
            m_fenbelioID.text = string.Empty;
        }       
    }

    public void ChangePlayerName()
    {
        // Renaming is a no-op until the NUF name-entry check passes.
        if (!NUF.PlayerNameEntered())
        {
            return;
        }

        StartCoroutine(ChangePlayerNameCoroutine());
    }

    private System.Collections.IEnumerator ChangePlayerNameCoroutine()
    {
        TextEntryDefinition definition = new TextEntryDefinition();

        definition.title = "NODE_05_NUF_04";
        // The popup opens prefilled with the alias last read by UpdatePlayerName and caps input at
        // 16 characters.
        definition.defaultText = m_playerAlias;
        definition.type = TextEntryPopup.LayoutType.Small;
        definition.hasCancelButton = true;
        definition.characterLimit = 16;
        // OK runs OnApplyPlayerNameChange as a coroutine with the entered text.
        definition.OnOKCoroutine = OnApplyPlayerNameChange;

        TextEntryPopup textPopup = SceneSingleton<WindowManager>.Instance.ShowPopup("TextEntry", definition) as TextEntryPopup;

        // Keeps this coroutine alive until the popup reports Closed.
        yield return new UnityEngine.WaitUntil(() => { return textPopup.Closed; });
    }

    private IEnumerator OnApplyPlayerNameChange(string name)
    {
        // The label is rebuilt from the user service afterwards rather than from the typed string,
        // so it shows whatever alias the service holds once the update finishes.
        yield return NameEntry.UpdateAlias(name);

        UpdatePlayerName();
    }

    public void OpenStore()
    {
        // The top-right button toggles: with the store already open it sends Back to leave it.
        if (StoreScreen.IsOpen)
        {
            WindowFlow.Instance.Trigger("Back");
        }
        else
        {
            // Chat is collapsed before the store opens, and the store context records the
            // top-right button as the entry point.
            ChatButton.Collapse();
            StoreScreenContext ssc = new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.TopRight);
            WindowFlow.Instance.Trigger("Store", ssc);
        }
    }

    public void UpdateInventory()
    {
        Definitions.MonsterDefinition monster = m_state.Inventory.HelperMonster;
        // The portrait comes from the helper monster's graphics; the helper must be set, as it is
        // dereferenced directly.
        m_avatarPortraitLoader.Resource = monster.Payload.GetGraphics(monster).AvatarPortrait;
    }
    
    private void UpdateSubscription()
    {
        UpdatePlayerName();
    }
    
    public enum FreeGiftState
    {
        Locked = 0,
        Waiting = 1,
        Ready = 2,
        /// <summary>
        /// Unknown has no explicit value, so it is 3; it serves only as the nothing-seen-yet value
        /// of m_lastFreeGiftState.
        /// </summary>
        Unknown
    }

    public static FreeGiftState GetFreeGiftState()
    {
        // With IAP disabled the gift is Locked whatever the cooldown or adverts.
        if (!NUF.IAPEnabled())
        {
            return FreeGiftState.Locked;
        }

        bool onCooldown = Services.TimeService.ComputedCurrentServerTime < PlayerState.Instance.Gacha.NextIVIUseAvailable;
        //Not on cooldown, is the current placement iVi And is a video available?
        if (!onCooldown && SceneSingleton<MMAdvertising>.Instance.LastPlacement == MMAdDefinition.GachaIVIAd && SceneSingleton<MMAdvertising>.Instance.IsVideoAvailable())
        {
            return FreeGiftState.Ready;
        }
        // Waiting covers both a running cooldown and an ended cooldown with no gacha video ready,
        // so the badge stays pending until all three Ready conditions hold together.
        return FreeGiftState.Waiting;
    }

    private void Update()
    {
        // The check runs before the increment, so a refresh happens on the first frame after more
        // than three seconds have built up, and the count then restarts from zero.
        if (secondsPassed > 3.0f)
        {
            UpdateIVIBadge();
            secondsPassed = 0f;
        }

        secondsPassed += UnityEngine.Time.deltaTime;
    }

    public void UpdateIVIBadge()
    {
        FreeGiftState giftState = GetFreeGiftState();
        // Animator bools change only when the state changes; the Waiting branch still updates its
        // label on every call.
        bool stateChanged = !(m_lastFreeGiftState == giftState);
        switch (giftState)
        {
            case FreeGiftState.Locked:
                {
                    if (stateChanged)
                    {
                        m_Animator.SetBool(GiftPending, false);
                        m_Animator.SetBool(GiftReady, false);
                    }
                    break;
                }
            case FreeGiftState.Ready:
                {
                    if (stateChanged)
                    {
                        m_Animator.SetBool(GiftPending, false);

                        m_Animator.SetBool(GiftReady, true);
                    }

                    break;
                }
            case FreeGiftState.Waiting:
                {
                    if (stateChanged)
                    {
                        m_Animator.SetBool(GiftReady, false);

                        m_Animator.SetBool(GiftPending, true);
                    }                                        

                    TimeSpan NextIVIUseRemaining = PlayerState.Instance.Gacha.NextIVIUseAvailable.Subtract(Services.TimeService.ComputedCurrentServerTime);
                    // Truncated to whole seconds and floored at zero, so 125.7 seconds left shows
                    // as 125 and an elapsed cooldown gives 0.
                    int secondsRemaining = UnityEngine.Mathf.Max(0, (int)NextIVIUseRemaining.TotalSeconds);

                    // We don't want to hammer the localisation + string manipulation code every frame just for a label
                    if (secondsRemaining != m_freeGiftSecondsRemaining)
                    {
                        // Zero means the cooldown has run out while still Waiting for a video, so
                        // the soon text replaces the countdown.
                        if (secondsRemaining > 0)
                        {
                            System.Text.StringBuilder sb = LocalizationUtils.SharedStringBuilder;
                            sb.AppendFormat("{0} {1}", MelriLor.Core.Singleton<Localization>.Instance.Translate("NEXT_GIFT"), TimeSpan.FromSeconds(secondsRemaining).ToReadableString(true, 2));
                            m_freeGiftTimerText.text = sb.ToString();
                        }
                        else
                        {
                            string youGotSomething = MelriLor.Core.Singleton<Localization>.Instance.Translate("NEXT_GIFT_SOON");
                            m_freeGiftTimerText.text = youGotSomething;
                        }

                        m_freeGiftSecondsRemaining = secondsRemaining;
                    }

                    // If the advert becomes available during our countdown, refresh the UI so we'll show it
                    if (secondsRemaining <= 20 && SceneSingleton<MMAdvertising>.Instance.GetVideoState() != MelriLor.Advertising.Video.AdState.Loading)
                    {
                        // Within the last 20 seconds a gacha video is requested again unless one
                        // is already loading, so one can be ready when the cooldown ends.
                        SceneSingleton<MMAdvertising>.Instance.CacheVideo(MMAdDefinition.GachaIVIAd);
                    }
                }
                break;
        }

        // Recorded after every call, so the next call compares against this state.
        m_lastFreeGiftState = giftState;
    }

    public void OnPlacementCached(MMAdDefinition def)
    {
        if (def != MMAdDefinition.GachaIVIAd)
        {
            UpdateIVIBadge();
        }
    }

    public void OnIVIFinished(bool success, MMAdDefinition def)
    {
        // Any finished video, successful or not and for any placement, triggers a badge refresh.
        UpdateIVIBadge();
    }
}
