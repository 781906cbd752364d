using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MM;
using MelriLor.UI;

/// <summary>
/// Inbox message display in the list
/// </summary>
public class InboxItem : MonoBehaviour
{
    #region Members
    /// <summary>
    /// The clock symbol used next to the timer
    /// </summary>
    private const string TextTimeIcon = "†";

    /// <summary>
    /// Image container of reward icon
    /// </summary>
    [SerializeField]
    private SpriteResourceLoader m_icon;

    /// <summary>
    /// Title of the message
    /// </summary>
    [SerializeField]
    private Text m_title;

    /// <summary>
    /// Content of the message
    /// </summary>
    [SerializeField]
    private LocalizeText m_description;

    /// <summary>
    /// Expiry timer of the message
    /// </summary>
    [SerializeField]
    private Text m_timerText;

    /// <summary>
    /// Button to open message
    /// </summary>
    [SerializeField]
    private UberButton m_button;

    /// <summary>
    /// New message indication visual object
    /// </summary>
    [SerializeField]
    private GameObject m_new;

    /// <summary>
    /// The Inbox message
    /// </summary>
    private GameMessage m_message;
    #endregion // Members

    #region Properties
    /// <summary>
    /// Return the message instance
    /// </summary>
    public GameMessage Message
    {
        get
        {
            return m_message;
        }
    }
    #endregion // Properties

    #region Methods
    /// <summary>
    /// Notification for message read
    /// </summary>
    public event System.Action<InboxItem> MessageRead = delegate { };

    /// <summary>
    /// Populate the message data into the UI
    /// </summary>
    public void Populate(GameMessage message)
    {
        // Keep the message before refreshing, because RefreshUI reads its title, description, read
        // flag and reward.
        m_message = message;
        RefreshUI();

        if (message.Reward != null)
        {
            var rewards = new List<RewardsManifest.Reward>();
            // Only the first reward gives the list icon. With no reward, or an empty reward list,
            // the icon keeps whatever resource it already had.
            GameManifest.Instance.Rewards.GetRewardSprites(message.Reward, ref rewards);
            if (rewards.Count > 0)
            {
                var reward = rewards[0];
                // Artefact rewards take their sprite from the artefact manifest by name, not from
                // the reward entry.
                if (reward.Currency == RewardsManifest.CurrencyType.Artefact)
                {
                    var resource = GameManifest.Instance.Artefacts.GetSpriteResourceByIdentifier(reward.Name);
                    m_icon.Resource = resource;
                }
                else
                {
                    m_icon.Resource = reward.SpriteResource;
                }
            }
        }

        // Set after RefreshUI, so the marker follows the read flag as it is now.
        m_new.SetActive(!message.IsRead);
    }

    /// <summary>
    /// Update the message timer
    /// </summary>
    public void Update()
    {
        if (m_message != null)
        {
            // Runs every frame. Before Populate it does nothing, since the message is null.
            m_timerText.text = TextTimeIcon + m_message.GetTimeRemaining().ToReadableString();
        }
    }

    /// <summary>
    /// Opens the message
    /// </summary>
    public void OpenMessage()
    {
        StartCoroutine(OpenMessageCoroutine());
    }

    /// <summary>
    /// Notifies when the message is opened
    /// </summary>
    private IEnumerator OpenMessageCoroutine()
    {
        InboxMessageContext context = new InboxMessageContext(m_message);
        // The state is kept so both waits below can tell this popup apart from any other window.
        State messageState = MelriLor.Core.Singleton<WindowFlow>.Instance.Trigger("InboxMessage", context);
        // Wait until the popup is really active first. Otherwise the exit check could pass before
        // it ever opened.
        yield return new WaitUntil(() => MelriLor.Core.Singleton<WindowFlow>.Instance.ActiveState == messageState);
        yield return new WaitUntil(() => messageState.StateHasExited);
        // The popup may have marked the message read or claimed, so refresh before telling
        // listeners.
        RefreshUI();
        // The inbox screen may destroy this object in response, so nothing after this line should
        // depend on other screen state.
        MessageRead(this);
        m_new.SetActive(false);
    }

    /// <summary>
    /// Refresh the message presentation
    /// </summary>
    private void RefreshUI()
    {
        // Title and description
        string translation = null;
        if (MelriLor.Core.Singleton<Localization>.Instance.TryTranslate(m_message.Title, out translation))
        {
            m_title.text = translation;
        }
        else
        {
            m_title.text = m_message.Title;
        }

        if (!string.IsNullOrEmpty(m_message.Description))
        {
            m_description.SetKey(m_message.Description);
        }
        else
        {
            // Once hidden, the description is never shown again, even if a later message has one.
            m_description.gameObject.SetActive(false);
        }

        // Message component visuals
        m_button.SetNewNotification(!m_message.IsRead);
        // The notification style is used only while a reward is still waiting on an unread
        // message.
        m_button.ButtonState = m_message.Reward != null && !m_message.IsRead ? ButtonType.Notification : ButtonType.Normal;
    }
    #endregion // Methods
}
