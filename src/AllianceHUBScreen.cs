/*
 * Drives the alliance hub view by reading the shared PlayerState.Instance.Alliance data and
 * pushing it into the name and description fields, the experience bar, the faction banner, the
 * raid key row or attack container, and the lab stash buttons. AllianceHubContext calls
 * OnHubStateChange, Refresh and DefenceReportAvailable as it loads, and PopulateScreen fans out to
 * the raid, under-attack and stash helpers. The banner loads asynchronously, so the raid panel
 * animator stays disabled until OnFactionBannerRetained colours the banner and enables the
 * animator. The raid id of the last defence report the player opened is kept in a per-user state
 * service, so the results panel appears only for a report the player has not yet seen.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using MM.Online;
using MM.Online.Models;
using System.Collections;
using System;
using System.Collections.Generic;
using Definitions;
using MM.Online.Requests;

public class AllianceHUBScreen : MonoBehaviour
{
    /// <summary>
    /// Key for the raid id of the last defence report the player opened. CheckRaidReports writes it
    /// and PopulateLabStash compares against it.
    /// </summary>
    private const string KeyRaidDefenceReport = "RaidDefenceReport";

	[Header("UI Elements")]
	[SerializeField] Text m_allianceNameText = null;
	[SerializeField] Text m_allianceDescription = null;
	[SerializeField] Text m_membersText = null;
	[SerializeField] Text m_materialValue = null;
	[SerializeField] GameObject m_keysNode = null;
	[SerializeField] Text m_allianceIntroNameText = null;
	[SerializeField] Text m_allianceLevelText = null;
	[SerializeField] Slider m_allianceExpBar = null;
	[SerializeField] GameObjectResourceLoader m_bannerLocator = null;
	[SerializeField] UberButton m_settingsButton = null;
	[SerializeField] LocalizeText m_allianceLeagueBannerText = null;
	[SerializeField] RaidContainerBeingAttacked m_underAttackContainer;
	[SerializeField] AllianceLabStashContainer m_labStashContainer = null;
    [SerializeField] GameObject m_keycontainer;
    [SerializeField] RaidContainerAttack m_attackContainer;
    [SerializeField] RaidAttackKeyItem m_attackKeyPrefabTemplate;
    /// <summary>
    /// One key item per faction, created once by InitialiseKeys and reused on later refreshes. A
    /// list index equals the FactionType value cast to int.
    /// </summary>
    private List<RaidAttackKeyItem> m_factionKeys = new List<RaidAttackKeyItem>();
    [SerializeField] GameObject m_eligibleTick = null;
    [SerializeField] Animator m_hubRaidPanelAnimator = null;
    [SerializeField] AllianceHubContext m_hubContext;
    [SerializeField] UberButton m_editCrewButton = null;
    [SerializeField] UberButton m_shieldButton = null;
    private PlayerStateAlliance m_allianceState;
    /// <summary>
    /// Phase from the previous PopulateRaidBattleState call. A difference from the new phase
    /// triggers the panel-change animation, and before the first call it holds the enum's default
    /// value.
    /// </summary>
    private RaidBattlePhase m_raidBattlePhase;
    [SerializeField] GameObject m_defenceResultsContainer;
    
    //Nuf Step
    [Header("NUF")]
    [SerializeField] TutorialStep m_stepSyndicateHub = null;

        
    private bool m_pendingResultsRequest = false;
    private void Awake()
    {
        m_bannerLocator.KeepPrefabName = true;
        m_bannerLocator.OnRetained += OnFactionBannerRetained;
        m_bannerLocator.Resource = GameManifest.Instance.GenericGraphicsManifest.HubFactionBanner;

        // Held off until the banner exists, because OnFactionBannerRetained rebinds the animator
        // against it before enabling it.
        m_hubRaidPanelAnimator.enabled = false;

        // One-shot flag, cleared here so the Gacha window opens only once per request.
        if (GachaPortal.OpenGachaFromMap)
        {
            WindowManager.Show("Gacha");
            GachaPortal.OpenGachaFromMap = false;
        }
    }

    void OnEnable()
    {
        // Re-read on every enable so the cached state follows the current player data. The Kicked
        // subscription is paired with the removal in OnDisable.
        m_allianceState = PlayerState.Instance.Alliance;
        ChatManager.Instance.Kicked += OnKicked;
    }

    void OnDisable()
    {
        ChatManager.Instance.Kicked -= OnKicked;
    }

    private void OnFactionBannerRetained(GameObject banner)
    {
        // Unsubscribes itself so that a later retain does not rerun the tutorial step or rebind
        // the animator.
        m_bannerLocator.OnRetained -= OnFactionBannerRetained;

        UpdateFactionBanner(banner);
        m_hubRaidPanelAnimator.Rebind();
        m_hubRaidPanelAnimator.enabled = true;
        TutorialManager.ExecuteStepOnce(m_stepSyndicateHub);
        m_stepSyndicateHub.ExecutedOnce = true;
    }

    private void OnKicked()
    {
        WindowFlow.Instance.Trigger("AllianceJoin");
    }

    public void Refresh()
    {
        PopulateScreen();
    }

    /// <summary>
    /// Indexed by (int)FactionType in UpdateFactionBanner, so faction value 0 maps to Fire and
    /// value 4 maps to Light. The order of entries is therefore the mapping itself.
    /// </summary>
    public static Element.Type[] FactionMappings = new Element.Type[]
    {
        Element.Type.Fire,
        Element.Type.Water,
        Element.Type.Earth,
        Element.Type.Dark,
        Element.Type.Light
    };

    /// <summary>
    /// Creates the five key items on the first call only. Every call then re-reads the lab key
    /// counts and initiate costs for each faction and repopulates the items.
    /// </summary>
    private void InitialiseKeys()
    {
        if (m_factionKeys.Count == 0)
        {
            for (var i = 0; i < 5; i++)
            {
                var inst = Instantiate<RaidAttackKeyItem>(m_attackKeyPrefabTemplate);
                inst.transform.SetParent(m_keycontainer.transform, false);
                m_factionKeys.Add(inst);
            }
        }

        m_allianceState = PlayerState.Instance.Alliance;
        var role = m_allianceState.PlayerRole;
        // When either the lab or the cost data is missing, the items keep whatever they showed
        // before.
        if (m_allianceState.Lab != null && m_allianceState.AllianceInitiateCosts != null)
        {
            var cost = 0;
            for (var i = 0; i < m_factionKeys.Count; i++)
            {
                var k = m_factionKeys[i];

                var amount = 0;
                // The loop index is read as a faction. Index 0 takes the Red counts and the Red
                // cost, and index 4 takes the Light ones.
                switch ((FactionType)i)
                {
                    case FactionType.Red:
                        amount = (int)m_allianceState.Lab.FactionKeysRed;
                        cost = m_allianceState.AllianceInitiateCosts.RedKeyCost.Value;
                        break;
                    case FactionType.Green:
                        amount = (int)m_allianceState.Lab.FactionKeysGreen;
                        cost = m_allianceState.AllianceInitiateCosts.GreenKeyCost.Value;
                        break;
                    case FactionType.Blue:
                        amount = (int)m_allianceState.Lab.FactionKeysBlue;
                        cost = m_allianceState.AllianceInitiateCosts.BlueKeyCost.Value;
                        break;
                    case FactionType.Dark:
                        amount = (int)m_allianceState.Lab.FactionKeysDark;
                        cost = m_allianceState.AllianceInitiateCosts.PrupleKeyCost.Value;
                        break;
                    case FactionType.Light:
                        amount = (int)m_allianceState.Lab.FactionKeysLight;
                        cost = m_allianceState.AllianceInitiateCosts.YellowKeyCost.Value;
                        break;
                }

                // Despite its name, this flag comes only from the start_raid role permission and
                // ignores both the key amount and the cost.
                var canAfford = role.HasPermission("start_raid");
                k.Populate(m_hubContext, (FactionType)i, amount, cost, canAfford);
                // Hides the key of the alliance's own faction. For example, an alliance whose
                // faction value is 2 hides the third item and leaves four visible.
                k.gameObject.SetActive((int)m_allianceState.Alliance.FactionType != i);
            }
        }
    }

    /// <summary>
    /// Both the shield purchase and the shield expiry re-fetch the user alliance from the server
    /// and then repaint.
    /// </summary>
    public void OnShieldBuyConfirmation()
    {
        StartCoroutine(RefreshFromServer());
    }

    public void OnShieldExpired()
    {
        StartCoroutine(RefreshFromServer());
    }

    private IEnumerator RefreshFromServer()
    {
        yield return AllianceRequest.GetUserAlliance();
        // Repaints once the request has finished, without checking whether it succeeded.
        Refresh();
    }

    public void OnJoinAttackPressed()
    {
        m_hubContext.OnJoinRaid();
    }

    /// <summary>
    /// Does nothing when the player has no alliance, so the fields keep their previous contents.
    /// </summary>
    private void PopulateScreen()
    {
        var player = PlayerState.Instance;
        m_allianceState = player.Alliance;
        var alliance = m_allianceState.Alliance;

		if (alliance != null)
		{
			m_allianceNameText.text = alliance.Name;
			m_allianceIntroNameText.text = alliance.Name;
            if (string.IsNullOrEmpty(alliance.Description))
            {
                // An empty or null description falls back to the localized announcement text.
                m_allianceDescription.text = Localization.Instance.Translate("SYN_ANNOUNCEMENT_BODY");
            }
            else
            {
                m_allianceDescription.text = alliance.Description;
            }

            if (player.Alliance.RaidEventContext != null)
            {
                // The current league is passed as the localization parameter, and OnLocalize
                // re-renders the banner text with it.
                m_allianceLeagueBannerText.Parameters = new object[] { player.Alliance.RaidEventContext.CurrentLeague };
                m_allianceLeagueBannerText.OnLocalize();
            }

			var currentXP = alliance.Exp;
			var allianceLevel = AllianceDatabase.Instance.GetLevel(alliance.Level);
			var totalXP = allianceLevel.XP;
			// Fill is the current XP divided by the XP of the current level's database entry, so
			// 250 of 1000 gives 0.25. The float casts stop integer division from truncating the
			// result to 0.
			m_allianceExpBar.value = (float)currentXP/(float)totalXP;

			if (player.Alliance.RaidEventContext != null)
			{
				var stash = (int)player.Alliance.RaidEventContext.Material;
                m_labStashContainer.SetStashAmount(stash);
			}

			var monsters = player.Monsters.FindAll(m =>
			{
				return m.IsRaidDefender == true;
			});

			// Exactly three raid defenders gives a normal button. Any other count, fewer or more,
			// highlights the button as a call to action.
			if (monsters.Count == 3)
			{
				m_editCrewButton.ButtonState = ButtonType.Normal;
			}
			else
			{
				m_editCrewButton.ButtonState = ButtonType.CTA;
			}

            PopulateRaidBattleState(player.Alliance.RaidUserAttackContext);
            PopulateUnderAttackState(player.Alliance);
            PopulateLabStash(player.Alliance);

            m_membersText.text = $"{player.Alliance.AllianceMembers.Count} / {alliance.MemberCap}";
			
			m_allianceLevelText.text = player.Alliance.Alliance.Level.ToString();

			// On the first populate the banner may not be loaded yet, and in that case the
			// colouring happens later in OnFactionBannerRetained.
			if (m_bannerLocator.ResourceInstance != null)
			{
                UpdateFactionBanner(m_bannerLocator.ResourceInstance);
			}

			var role = player.Alliance.PlayerRole;
			if (role.HasPermission("edit_alliance"))
			{
				m_settingsButton.ButtonState = ButtonType.Normal;
			}
			else
			{
				m_settingsButton.ButtonState = ButtonType.Inactive;
			}

            m_eligibleTick.gameObject.SetActive(player.Alliance.HasContribution);
            // Opening the hub marks the vault payout badge as seen.
            RaidBadges.MarkVaultPayoutSeen();

            // Achievements are reported only while IsLoggedIn is true, and again on every
            // populate. Elders and leaders also report BecomeElderOrLeader.
            if (player.Alliance.IsLoggedIn)
            {
                var roleType = role.GetRoleType();
                if (roleType == AllianceMember.RoleType.Elder || roleType == AllianceMember.RoleType.Leader)
                {
                    Achievements.BecomeElderOrLeader();
                }
                Achievements.JoinedAlliance();
            }

        }
	}

    /// <summary>
    /// The container is optional, and its visibility follows IsUnderAttack.
    /// </summary>
    private void PopulateUnderAttackState(PlayerStateAlliance playerState)
    {
        if (m_underAttackContainer != null)
        {
            var isUnderAttack = playerState.IsUnderAttack;

            m_underAttackContainer.gameObject.SetActive(isUnderAttack);
        }
    }

    /// <summary>
    /// Shows defence results when a report exists and its raid id differs from the stored one, or
    /// when nothing is stored. In that case the stash buttons are hidden. For example, with "A"
    /// stored and report "B", results show until CheckRaidReports stores "B". Otherwise the buttons
    /// are enabled only while the alliance is not under attack.
    /// </summary>
    private void PopulateLabStash(PlayerStateAlliance playerState)
    {
        var isUnderAttack = playerState.IsUnderAttack;
        var prevReport = GetLastSeenReport();
        var defenceReport = m_hubContext.m_defenceReport;

        if (defenceReport != null && (prevReport == null || prevReport != defenceReport.RaidId))
        {
            m_defenceResultsContainer.SetActive(true);
            m_labStashContainer.SetButtonsActive(false);
        }
        else
        {
            m_defenceResultsContainer.SetActive(false);
            m_labStashContainer.SetButtonsActive(!isUnderAttack);
        }
    }


	private void UpdateFactionBanner(GameObject banner)
	{
        var player = PlayerState.Instance;
        var alliance = player.Alliance.Alliance;
        // Relies on the banner carrying an ElementalColouring component, and colours it through
        // FactionMappings by the alliance's faction.
        banner.GetComponent<ElementalColouring>().CurrentElement = FactionMappings[(int)alliance.FactionType];
		
	}
	
	/// <summary>
	/// Only HubLoading is handled: it hides both raid panels until PopulateRaidBattleState chooses
	/// one after the load.
	/// </summary>
	public void OnHubStateChange(AllianceHubContext.State state)
    {
        switch (state)
        {
            case AllianceHubContext.State.HubLoading:
            {
                m_keysNode.SetActive(false);
                m_attackContainer.gameObject.SetActive(false);
            } break;
            default:
                break;
        }
    }

    /// <summary>
    /// A null context leaves both panels as they were. The Start phase shows the key row, and the
    /// later phases show the attack container.
    /// </summary>
    private void PopulateRaidBattleState(RaidUserAttackContext state)
    {
        if (state != null)
        {
            switch (state.Phase)
            {
                case RaidBattlePhase.Start:
                {
                    InitialiseKeys();
                    m_keysNode.SetActive(true);
                    m_attackContainer.gameObject.SetActive(false);
                } break;
                case RaidBattlePhase.PickTeam:
                case RaidBattlePhase.PickOpponent:
                case RaidBattlePhase.Spectate:
                case RaidBattlePhase.Ended:
                {
                    m_keysNode.SetActive(false);
                    m_attackContainer.gameObject.SetActive(true);
                    m_attackContainer.Populate();
                } break;
                default:
                    break;
            }

            // The animation plays only when the phase changes. The phase is stored afterwards so
            // the next call compares against this one.
            if (m_raidBattlePhase != state.Phase)
            {
                StartCoroutine(PlayChangePanelAnim());
            }
            m_raidBattlePhase = state.Phase;
        }
    }

    private IEnumerator PlayChangePanelAnim()
    {
        // Waits 0.3 seconds before firing the trigger.
        yield return new WaitForSeconds(0.3f);
        m_hubRaidPanelAnimator.SetTrigger("ChangeRaidPanel");
    }
    public void EditRaidDefenceCrew()
    {
        StartCoroutine(OpenRaidDefenceCrewScreen());
    }

    private IEnumerator GetDefenseReport()
    {
        var request = Raid.FetchLatestDefenseReport();

        yield return request;
    }
    /// <summary>
    /// Blocks input and shows loading while the defence teams download. The button returns to CTA
    /// whatever the defender count, and the crew window opens only on success.
    /// </summary>
    private IEnumerator OpenRaidDefenceCrewScreen()
    {
        RequestBlockerScreen.Instance.Show();
        m_editCrewButton.ButtonState = ButtonType.Loading;

        var request = AllianceRequest.RetrieveRaidDefenceTeams();

        yield return request;

        m_editCrewButton.ButtonState = ButtonType.CTA;
        RequestBlockerScreen.Instance.Hide();

        if (request.IsSuccessful)
        {
            WindowFlow.Instance.Trigger("AllianceRaidDefenceCrews");
        }
    }

    /// <summary>
    /// Returns null when the service is unavailable or nothing is stored. Otherwise it returns the
    /// stored value converted to a string.
    /// </summary>
    private string GetLastSeenReport()
    {
        var service = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.PrivateUserStateService>();
        if (service != null)
        {
            var data = service.GetUserStateData(KeyRaidDefenceReport);
            if (data == null)
            {
                return null;
            }

            return Convert.ToString(data);
        }

        return null;
    }

    /// <summary>
    /// Does nothing when the service is unavailable, so in that case the report id is not
    /// remembered.
    /// </summary>
    private void SetLastSeenReport(string reportID)
    {

        var service = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.PrivateUserStateService>();
        if (service != null)
        {
            service.SetUserStateData(KeyRaidDefenceReport, reportID);
        }
    }

    /// <summary>
    /// Called by AllianceHubContext after it stores a new report, to re-evaluate the results panel
    /// and the stash buttons.
    /// </summary>
    public void DefenceReportAvailable()
    {
        var player = PlayerState.Instance;
        PopulateLabStash(player.Alliance);
    }

    /// <summary>
    /// Opens the report window and records the report's raid id as seen, so later PopulateLabStash
    /// calls stop showing results for that report.
    /// </summary>
    public void CheckRaidReports()
    {
        if (m_hubContext.m_defenceReport != null)
        {
            WindowFlow.Instance.Trigger<AllianceRaidDefenseReport>("AllianceRaided", m_hubContext.m_defenceReport);
            SetLastSeenReport(m_hubContext.m_defenceReport.RaidId);
        }
    }
}
