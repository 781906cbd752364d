using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.UI;

/// <summary>
/// Popup to present inbox message to the player
/// </summary>
public class InboxMessagePopup : Window, IShowable<InboxMessageContext>
{
    #region Members
    /// <summary>
    /// Same clock prefix as the list item, so both timers read alike.
    /// </summary>
    private const string TextTimeIcon = "†";

    /// <summary>
    /// Prefab for the reward container object
    /// </summary>
    [SerializeField]
    private GameObject m_rewardPrefab;

    /// <summary>
    /// Parent object of where to create the reward objects
    /// </summary>
    [SerializeField]
    private GameObject m_rewardsParent;

    /// <summary>
    /// Button to collect the message reward
    /// </summary>
    [SerializeField]
    private UberButton m_collectButton;

    /// <summary>
    /// Button object to delete the message
    /// </summary>
    [SerializeField]
    private GameObject m_deleteButton;

    /// <summary>
    /// Button object to accept the message
    /// </summary>
    [SerializeField]
    private GameObject m_okButton;

    /// <summary>
    /// Button object to redirect to a URL
    /// </summary>
    [SerializeField]
    private GameObject m_goButton;

    /// <summary>
    /// Content of the message
    /// </summary>
    [SerializeField]
    private SmartText m_messageText;

    /// <summary>
    /// Expiry timer text
    /// </summary>
    [SerializeField]
    private Text m_timerText;

    /// <summary>
    /// Reset scroll to top of scroll rect
    /// </summary>
    [SerializeField]
    private ScrollRect m_scrollRect;

    /// <summary>
    /// Instantiated reward objects
    /// </summary>
    private List<GameObject> m_rewards = new List<GameObject>();

    /// <summary>
    /// The context object, this is initialized on show
    /// </summary>
    private InboxMessageContext m_context;
    #endregion // Members

    #region Methods
    /// <summary>
    /// Override of the window IShowable implementation
    /// </summary>
    public void Show(InboxMessageContext context)
    {
        // Lockdown the backbutton while we are active
        MelriLor.Core.Singleton<BackButtonHandler>.Instance.ModalLock = true;

        // Store the context first, because every later step reads the message through it.
        m_context = context;

        // Message content
        string translation = null;
        if (MelriLor.Core.Singleton<Localization>.Instance.TryTranslate(context.Message.Content, out translation))
        {
            m_messageText.text = translation;
        }
        else
        {
            m_messageText.text = context.Message.Content;
        }

        // Remove rewards from an earlier show before adding new ones. Otherwise they would pile up
        // when the popup is reused.
        DestroyRewards();
        PopulateRewards();
        DetermineButtonStates();

        // Delayed to the end of the frame so layout has sized the content first. A value of 1
        // means the top.
        StartCoroutine(ResetScroll());
    }

    /// <summary>
    /// Resets the scroll values at the next available frame
    /// </summary>
    private IEnumerator ResetScroll()
    {
        yield return new WaitForEndOfFrame();
        m_scrollRect.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Update function, used to update the expiry timer
    /// </summary>
    public void Update()
    {
        // Tick the expiry timer onscreen
        if (m_context != null)
        {
            // Runs every frame once a context exists. Before the first Show it does nothing.
            m_timerText.text = TextTimeIcon + m_context.Message.GetTimeRemaining().ToReadableString();
        }
    }

    /// <summary>
    /// Button handler for closing this screen
    /// </summary>
    public void OnClose()
    {
        // Marks the message read even when a reward was not collected.
        m_context.Message.FlagMessageAsRead();

        // Unlock the backbutton
        MelriLor.Core.Singleton<BackButtonHandler>.Instance.ModalLock = false;

        // The back-button lock must be released before going back, or the next window stays
        // locked.
        this.WindowFlow.Trigger("Back");
    }

    /// <summary>
    /// Delete the message from player inbox
    /// </summary>
    public void OnDelete()
    {
        // Flagged as read as well as deleted, so the read list matches.
        m_context.Message.FlagMessageAsRead();
        m_context.Message.FlagMessageAsDeleted();

        // Unlock the backbutton
        MelriLor.Core.Singleton<BackButtonHandler>.Instance.ModalLock = false;

        this.WindowFlow.Trigger("Back");
    }

    /// <summary>
    /// Button handler for collecting message
    /// </summary>
    public void OnCollect()
    {
        // The message is marked read before the claim. A failed claim still leaves it read.
        m_context.Message.FlagMessageAsRead();
        StartCoroutine(Collect());
    }

    /// <summary>
    /// Opens the URL of the message
    /// </summary>
    public void OnGoURL()
    {
        m_context.Message.OpenURL();
    }

    /// <summary>
    /// Handles collection of message reward
    /// </summary>
    private IEnumerator Collect()
    {
        // Show loading state and disable all reward animations
        m_collectButton.ShowLoading();
        // Stops wallet visuals from ticking up while the reward screens play. It is cleared below
        // on both success and failure.
        MelriLor.Core.Singleton<PlayerState>.Instance.Wallet.BlockVisualCurrencyUpdate = true;

        // Request the claim of the inbox reward
        var request = MM.Online.Inbox.ClaimInboxReward(m_context.Message.GUID);
        yield return request;

        if (request.IsSuccessful)
        {
            // Handle monster rewards, display monster gain screen to the player
            if (request.Monster != null)
            {
                // The monster is looked up in the player's collection, so the claim is expected to
                // have added it already.
                var monster = MelriLor.Core.Singleton<PlayerState>.Instance.Monsters.Find(m => m.MonsterIdentifier == request.Monster.Type);
                if (monster != null)
                {
                    var reward = m_context.Message.Reward;
                    // With no fixed monster identifier, the random shard count applies.
                    var shards = string.IsNullOrEmpty(reward.MonsterIdentifier) ? reward.MonsterRandomShards : reward.MonsterShards;
                    var evoContext = new MonsterEvolutionContext(monster, shards);
                    State evolutionShowState = this.WindowFlow.Trigger<MonsterEvolutionContext>("MonsterEvolutionPopup", evoContext);
                    // Wait for the popup to become active, then for it to exit, so each reward
                    // screen finishes before the next one starts.
                    yield return new WaitUntil(() => this.WindowFlow.ActiveState == evolutionShowState);
                    yield return new WaitUntil(() => evolutionShowState.StateHasExited);
                }
                else
                {
                    MM.Log.DebugRed(string.Format("Failed to find monster in player collection identifier={0}.", request.Monster.Type));
                }
            }

            // Handle artefact rewards, display artefact captured screen to the player
            if (request.Artefact != null)
            {
                var artefact = MelriLor.Core.Singleton<PlayerState>.Instance.Artefacts.Find(a => a.Definition.Identifier == request.Artefact.ArtefactIdentifier);
                if (artefact != null)
                {
                    State artefactShowState = this.WindowFlow.Trigger<Artefact>("CapturedArtefact", artefact);
                    yield return new WaitUntil(() => this.WindowFlow.ActiveState == artefactShowState);
                    yield return new WaitUntil(() => artefactShowState.StateHasExited);
                }
                else
                {
                    MM.Log.DebugRed(string.Format("Failed to find artefact identifier={0}.", request.Artefact.ArtefactIdentifier));
                }
            }

            // Set only after a successful claim. DetermineButtonStates then hides the collect
            // button.
            m_context.Message.RewardClaimed = true;

            // Flag all rewards as claimed
            for (int i = 0; i < m_rewards.Count; ++i)
            {
                var populator = m_rewards[i].GetComponent<RewardPopulator>();
                populator.Claimed = true;
            }
        }
        else
        {
            // On failure, the error popup is waited on before loading ends, and RewardClaimed
            // stays false so the player can retry.
            yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(request);
        }

        // Unblocked on both paths. If this were skipped, wallet visuals would stay frozen.
        MelriLor.Core.Singleton<PlayerState>.Instance.Wallet.BlockVisualCurrencyUpdate = false;
        m_collectButton.HideLoading();

        // Disable collection
        DetermineButtonStates();
    }

    /// <summary>
    /// Instantiate the reward object and populates it
    /// </summary>
    private void PopulateRewards()
    {
        if (m_context.Message.Reward != null)
        {
            var resources = new List<RewardsManifest.Reward>();
            GameManifest.Instance.Rewards.GetRewardSprites(m_context.Message.Reward, ref resources);
            for (int i = 0; i < resources.Count; ++i)
            {
                var resource = resources[i];
                var newObject = Instantiate(m_rewardPrefab);
                newObject.transform.SetParent(m_rewardsParent.transform, false);
                m_rewards.Add(newObject);

                var populator = newObject.GetComponent<RewardPopulator>();
                // The claimed flag is passed in, so a message reopened after claiming shows its
                // rewards already claimed.
                populator.Populate(resource, TrackingCurrencyGainedSource.InboxMessage, m_context.Message.RewardClaimed);
                populator.Frame = false;
            }
        }
    }

    /// <summary>
    /// Destroys the reward object when collected
    /// </summary>
    private void DestroyRewards()
    {
        for (int i = 0; i < m_rewards.Count; ++i)
        {
            GameObject obj = m_rewards[i];
            // Destroy runs at the end of the frame, which is why the list is cleared on its own
            // line.
            UnityEngine.Object.Destroy(obj);
        }

        m_rewards.Clear();
    }

    /// <summary>
    /// Determine the button states based on message reward
    /// </summary>
    private void DetermineButtonStates()
    {
        // Message has a reward, present the collect button

        bool controlReward = m_context.Message.Reward != null && !m_context.Message.RewardClaimed;

        // Collect and OK are mutually exclusive. Delete is offered only when no unclaimed reward
        // remains and the message is not kept until expiry.
        m_collectButton.gameObject.SetActive(controlReward);
        m_okButton.SetActive(!controlReward);
        m_deleteButton.SetActive(!controlReward && !m_context.Message.PersistentUntilExpiry);
        // Independent of the reward: the link button shows whenever the message has a URL.
        m_goButton.SetActive(m_context.Message.HasURL);
    }
    #endregion // Methods
}
