using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Definitions;

/// <summary>
/// A summary of all the monsters in a single node of the game world
/// </summary>
public class MapNodeSummaryPopup : Window, IShowable<MapNode>
{
    /// <summary>
    /// Notification event that the summary is being shown
    /// </summary>
    public event System.Action Shown = delegate { };

    /// <summary>
    /// Notification event that the summary is being shown and the player will launch and play battle
    /// </summary>
    public event System.Action EnterClicked = delegate { };

    /// <summary>
    /// A cache of the battle event instance as an optimisation
    /// </summary>
    private BattleContext m_battleEvent;

    /// <summary>
    /// The node
    /// </summary>
    private MapNode m_node;

    [SerializeField]
    private Text m_title;

    [SerializeField]
    private Text m_nodeNumber;

    [SerializeField]
    private Text m_difficulty;

    [SerializeField]
    private GameObject m_skull;

    [SerializeField]
    private GameObject m_enterButton;

    [Header("Boss")]

    [SerializeField]
    private GameObject m_bossContainer;

    [SerializeField]
    private GameObjectResourceLoader m_bossObject;

    [Header("Rewards")]

    [SerializeField]
    private MapNodeRewardPopulator m_rewardPrefab;

    [SerializeField]
    private GameObject m_rewardsContainer;

    [Header("Cleanup")]
    [SerializeField]
    private GameObject m_cleanupButton;

    [SerializeField]
    private Text m_cleanupTime;

    [SerializeField]
    private Text m_cleanupFunction;

    [SerializeField]
    private GameObject m_cleanupCostObject;

    [SerializeField]
    private Text m_cleanupCost;

    [Header("Colouring")]
    [SerializeField]
    private ElementalColouring m_colouring;

    /// <summary>
    /// Event handler for Window.Show member, here we bridge between the interface
    /// and the view logic.
    /// </summary>
    public void Show(MapNode node)
    {
        m_node = node;
        m_title.SetText(node.Definition.LocalizedName);
        m_nodeNumber.text = node.Number.ToString();
        m_difficulty.text = MelriLor.Core.Singleton<PlayerState>.Instance.ActiveMap.City.Definition.LocalizedDifficultyType;
        // Written as an explicit comparison with true, which also allows a nullable flag.
        m_skull.SetActive(node.CaptureMonster == true);
        // Entry is hidden once the node has 3 stars, the highest that the three rewards cover.
        m_enterButton.SetActive(m_node.Stars < 3);

        PopulateBoss();
        PopulateRewards();
        PopulateCleanup();

        Shown();
        // Tracking runs after the listeners are notified.
        Funnel.Track(FunnelKeys.NodeSummaryPopup(m_node.Number));
    }

    /// <summary>
    /// Unity Event, we should only bind to events while we should be visible and hook up references.
    /// </summary>
    private void OnEnable()
    {
        // Cached only while enabled. UIOnAcceptClicked relies on the popup being enabled.
        m_battleEvent = MelriLor.Core.Singleton<BattleContext>.Instance;
    }

    /// <summary>
    /// Unity Event, free references when we know we can't do any more work
    /// </summary>
    private void OnDisable()
    {
        m_battleEvent = null;
    }

    /// <summary>
    /// Populate the boss
    /// </summary>
    private void PopulateBoss()
    {
        var populateBoss = m_node.BossMonster != null;
        m_bossContainer.SetActive(populateBoss);

        if (populateBoss)
        {
            // The boss's own payload picks the portrait for that boss.
            m_bossObject.Resource = m_node.BossMonster.Payload.GetGraphics(m_node.BossMonster).MapNodePortrait;
            m_colouring.CurrentElement = m_node.BossMonster.Element.Identifier;
        }
    }

    /// <summary>
    /// Populate the rewards
    /// </summary>
    private void PopulateRewards()
    {
        // Clear first, because the popup is reused for each node.
        m_rewardsContainer.DestroyChildren();
        // One entry per star, numbered 1 to 3.
        for (int i = 0; i < 3; ++i)
        {
            MapNodeRewardPopulator newObject = Instantiate(m_rewardPrefab);
            newObject.transform.SetParent(m_rewardsContainer.transform, false);
            
            newObject.Populate(m_node, i + 1);
        }
    }

    /// <summary>
    /// Populate the cleanup
    /// </summary>
    private void PopulateCleanup()
    {
        // Variants of the popup without a cleanup button skip this part entirely.
        if (!m_cleanupButton)
        {
            // Browsing node, dont do anything as it doesnt exist on the UI
            // This popup is intended to be re-used for all states but it is specific
            // for each one.
            return;
        }

        MM.Online.TimeService time = MM.Online.Services.TimeService;

        // A cleanup is ready to be finished at the current time
        var cleanupFinished = m_node.CleanupStarted && time.ComputedCurrentServerTime > m_node.CleanupTime;

        if (m_node.CanCleanup)
        {
            m_cleanupButton.SetActive(true);
            m_cleanupTime.SetText("?");
            m_cleanupFunction.SetText("CLEANUP");
        }
        else if (m_node.CleanupStarted && !m_node.CleanupFinished && !cleanupFinished)
        {
            m_cleanupButton.SetActive(false);

            var timeRemaining = m_node.CleanupTime.Subtract(time.ComputedCurrentServerTime);
            m_cleanupTime.text = timeRemaining.ToReadableString();
        }
        else if (m_node.CleanupFinished)
        {
            m_cleanupButton.SetActive(false);
            m_cleanupTime.SetText(string.Empty);
        }
        else if (cleanupFinished && !m_node.CleanupFinished)
        {
            m_cleanupButton.SetActive(true);
            m_cleanupFunction.SetText("CLEANUP_NOW");
            m_cleanupTime.SetText("CLEANUP_READY");
        }
        else
        {
            m_cleanupButton.SetActive(false);
            m_cleanupTime.SetText("?");
        }
    }

    /// <summary>
    /// Support for a button to call when the popup is closed and no interaction with the node
    /// has been made.
    /// </summary>
    public void UIOnClose()
    {
        m_node = null;
        this.Trigger("Map");
    }

    /// <summary>
    /// Event for interaction with this popup is clicked to "play" a block. This will prime the current
    /// running battle instance.
    /// </summary>
    public void UIOnAcceptClicked()
    {
        MM.Log.DebugYellow("UIOnAcceptClicked");

        EnterClicked();

        // Uses the battle instance cached in OnEnable.
        m_battleEvent.SetupBattle(m_node);
        this.Trigger("PlayerMonster");

        Funnel.Track(FunnelKeys.NodeSelectCrew(m_node.Number));
    }

    /// <summary>
    /// Handler for the cleanup button
    /// </summary>
    public void OnCleanupClicked()
    {
        // A node that has not started cleanup starts one; otherwise the click finishes it.
        if (!m_node.CleanupStarted)
        {
            StartCoroutine(StartCleanupCoroutine());
        }
        else
        {
            StartCoroutine(FinishCleanupCoroutine());
        }
    }

    /// <summary>
    /// Start cleanup request coroutine
    /// </summary>
    private IEnumerator StartCleanupCoroutine()
    {
        var request = MM.Online.Requests.Map.NodeStartCleanup(m_node);
        yield return request;
        // The UI is refreshed only on success. A failed request leaves it as it was.
        if (request.CleanupStarted)
        {
            PopulateCleanup();
        }
    }

    /// <summary>
    /// Finish cleanup request coroutine
    /// </summary>
    private IEnumerator FinishCleanupCoroutine()
    {
        var request = MM.Online.Requests.Map.NodeFinishCleanup(m_node);
        yield return request;
        if (request.CleanupFinished)
        {
            PopulateCleanup();
        }
    }
}
