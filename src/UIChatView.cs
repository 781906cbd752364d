/*
 * UIChatTexBox renders one chat text message with an avatar, a VIP marker, the sender's rank and a
 * relative timestamp that it refreshes every minute. UIChatView keeps these boxes and the
 * announcement boxes in step with the chat manager's message list. On each chat update it appends
 * boxes only for messages newer than its last box. If the user just sent a message or was near the
 * bottom, it then animates the scroll down and destroys the oldest surplus boxes. Enabling the
 * view rebuilds every box, and any connection state other than Connected hides the view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class UIChatTexBox : MonoBehaviour, IChatBox
{
    public MelriLor.UI.SmartText TopText;
    public Text MessageText;
    public GameObjectResourceLoader AvatarPortraitLoader;
    public ChatTextMessage Message { get; private set; }
    /// <summary>
    /// Stays false unless the sender is found among the player's alliance members and is marked
    /// VIP.
    /// </summary>
    private bool m_isVip;

    public void Init(ChatTextMessage message)
    {
        Message = message;
        MessageText.text = message.Message;
		var monsterDef = MonsterFactory.CreateMonsterDefinition (message.PortraitMonsterID, message.PortraitMonsterTier, 0, 1);
		AvatarPortraitLoader.Resource = monsterDef.Payload.GetGraphics (monsterDef).AvatarPortrait;

        var allianceMember = MelriLor.Core.Singleton<PlayerState>.Instance.Alliance.GetMemberWithID (Message.UserID);
        if (allianceMember != null) {
            m_isVip = allianceMember.VIP;
        }

        // Started only after Message is set, because the coroutine formats it right away.
        StartCoroutine(CoroutineUpdateTimers());
    }

    void UpdateTopText()
    {
        string allianceRank = string.Format("<c=#FFBE32FF>{0}</c>", Message.AllianceRank);
        string timestamp = string.Format("<c=#FFFFFFFF>{0}</c>", Message.FormattedTimePassed).ToLower();

        string format = m_isVip ? "[{0}<img=vip/>- {1}] {2}" : "[{0} - {1}] {2}";
        TopText.text = string.Format(format, Message.UserAlias, allianceRank, timestamp);
    }

    /// <summary>
    /// Draws the header at once and then every 60 seconds; Unity stops the coroutine when its
    /// GameObject is deactivated or destroyed.
    /// </summary>
    IEnumerator CoroutineUpdateTimers()
    {
        UpdateTopText();
        while (true)
        {
            yield return new WaitForSeconds(60f);
            UpdateTopText();
        }
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public int GetIndex()
    {
        return Message.Index;
    }
}

public class UIChatView : MonoBehaviour
{
    public GameObject ButtonSendEditor;
    public InputField InputText;
    public Transform BoxesContainer;
    public UIChatTexBox PrefabTextBox;
    public UIChatTexBox PrefabTextBoxMine;
    public UIChatAnnouncement PrefabAnnouncement;
    public ScrollRect MessagesScrollRect;
    public GameObjectResourceLoader BannerLocator;
	public Text OnlineFriends;
	public Text KeyboardHeight;
    ChatManager m_chatManager;
    float m_scrollPositionBeforeUpdate;
    bool m_messageTyped;
    bool m_chatUpdated;
    bool m_keyboardVisible = false;
    List<IChatBox> m_boxes = new List<IChatBox>();
    IEnumerator m_animateCoroutine;
    RectTransform m_rectTransform;
    TouchScreenKeyboard m_keyboard;

    void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
        // The banner is recoloured when the loader retains it, and again on each enable if it is
        // already loaded.
        BannerLocator.OnRetained += UpdateFactionBanner;
        BannerLocator.Resource = GameManifest.Instance.GenericGraphicsManifest.ChatFactionBanner;
    }

    void OnEnable()
    {
        m_chatManager = MelriLor.Core.Singleton<ChatManager>.Instance;
        m_chatManager.ChatUpdated += OnChatUpdate;
        m_chatManager.OnlineStatusUpdated += OnlineStatusUpdate;
        m_chatManager.ConnectionStateChanged += OnConnectionStateChanged;
        // Every existing box is destroyed and the list is cleared, so the OnChatUpdate call below
        // recreates boxes for all current messages.
        BoxesContainer.gameObject.DestroyChildren();
        m_boxes.Clear();
        if (BannerLocator.ResourceInstance != null)
        {
            UpdateFactionBanner(BannerLocator.ResourceInstance);
        }
        OnChatUpdate();
    }

    void OnDisable()
    {
        if (MelriLor.Core.Singleton<ChatManager>.Exists)
        {
            m_chatManager.ChatUpdated -= OnChatUpdate;
            m_chatManager.OnlineStatusUpdated -= OnlineStatusUpdate;
            m_chatManager.ConnectionStateChanged -= OnConnectionStateChanged;
        }
    }

    void UpdateFactionBanner(GameObject banner)
    {
        var faction = m_chatManager.Alliance.Alliance.FactionType;
        banner.GetComponent<ElementalColouring>().CurrentElement = AllianceHUBScreen.FactionMappings[(int)faction];
    }

    void OnChatUpdate()
    {
        // Saved before new boxes are added, so UpdateScroll can tell whether the user was already
        // near the bottom.
        m_scrollPositionBeforeUpdate = MessagesScrollRect.verticalNormalizedPosition;
        // Only messages with an index above the last box's index are added: if the last box shows
        // index 41 and the manager holds 40 to 45, boxes are made for 42 to 45. A value of -1
        // means no boxes exist yet.
        int maxIndex = m_boxes.Count > 0 ? m_boxes[m_boxes.Count - 1].GetIndex() : -1;
        for (int i = 0; i < m_chatManager.AllMessages.Count; i++)
        {
            IChatMessage message = m_chatManager.AllMessages[i];
            if (message == null) continue;

            if (maxIndex < message.Index)
            {
                ChatAnnouncementMessage announcement = message as ChatAnnouncementMessage;
                if (announcement != null)
                {
                    UIChatAnnouncement box = Instantiate<UIChatAnnouncement>(PrefabAnnouncement);
                    box.Init(announcement);
                    box.transform.SetParent(BoxesContainer, false);
                    m_boxes.Add(box);
                }
                else
                {
                    ChatTextMessage textMessage = message as ChatTextMessage;
                    if (textMessage != null)
                    {
                        UIChatTexBox box = textMessage.IsMine ? Instantiate<UIChatTexBox>(PrefabTextBoxMine) : 
                            Instantiate<UIChatTexBox>(PrefabTextBox);
                        box.Init(textMessage);
                        box.transform.SetParent(BoxesContainer, false);
                        m_boxes.Add(box);
                    }
                }
            }
        }
        StartCoroutine(UpdateScroll());
        OnlineStatusUpdate();

    }

    void OnlineStatusUpdate()
    {
        OnlineFriends.text = m_chatManager.OnlineUsers.Count.ToString();
    }

    IEnumerator UpdateScroll()
    {
        yield return new WaitForEndOfFrame();
        // Position 0 is the bottom, so the view auto-scrolls only after the user sent a message or
        // when it was already in the bottom tenth; otherwise the reader's position is kept.
        if ( m_messageTyped || m_scrollPositionBeforeUpdate < 0.1f)
        {
            if (m_animateCoroutine != null)
            {
                StopCoroutine(m_animateCoroutine);
            }
            m_animateCoroutine = AnimateOverTime(MessagesScrollRect.verticalNormalizedPosition, 0f, 0.5f);
            yield return m_animateCoroutine;
            yield return new WaitForEndOfFrame();
            // Cleanup runs only after the animation ends, and m_messageTyped is cleared only after
            // both finish.
            yield return Cleanup();
            m_messageTyped = false;
        }
    }

    /// <summary>
    /// Lerp clamps its factor to 1, so a final frame that overshoots the duration still lands
    /// exactly on the target.
    /// </summary>
    IEnumerator AnimateOverTime(float from, float to, float seconds)
    {
        float animationTime = 0f;
        while (animationTime < seconds)
        {
            animationTime += Time.deltaTime;
            float lerpValue = animationTime / seconds;
            MessagesScrollRect.verticalNormalizedPosition = Mathf.Lerp(from, to, lerpValue);
            yield return null;
        }
    }

    IEnumerator Cleanup()
    {
        // Removes the oldest boxes so the box count matches the message count; for example, 55
        // boxes and 50 messages destroy the first five. The position is then pinned to the bottom.
        if (m_boxes.Count > m_chatManager.AllMessages.Count)
        {
            int difference = m_boxes.Count - m_chatManager.AllMessages.Count;
            
            for (int i = 0; i < difference; i++)
            {
                Destroy(m_boxes[i].GetGameObject());
            }
            while (m_boxes.Count > m_chatManager.AllMessages.Count)
            {
                m_boxes.RemoveAt(0);
            }
        }
        yield return new WaitForEndOfFrame();
        MessagesScrollRect.verticalNormalizedPosition = 0f;
    }

    void OnConnectionStateChanged(ChatManager.State state)
    {
        // Deactivating the object also runs OnDisable, which unsubscribes the view from the
        // manager.
        if (state != ChatManager.State.Connected)
        {
            gameObject.SetActive(false);
        }
    }

    public void UISubmit()
    {
        // Blank or whitespace-only input is not sent, but the text that is sent is the untrimmed
        // original.
        if (!string.IsNullOrEmpty(InputText.text.Trim()))
        {
            m_chatManager.SendTextMessage(InputText.text);
            m_messageTyped = true;
        }
        // Clears the bottom offset set by UIInputChange, whether or not anything was sent.
        m_rectTransform.offsetMin = new Vector2(m_rectTransform.offsetMin.x, 0f);
        InputText.text = string.Empty;
    }

    public void UIInputEnd(string value)
    {
        UISubmit();
    }
    public void UIInputChange(string value)
    {
        // Scales the height to a 1136-unit reference height; a positive result is reduced by 100
        // (400 becomes 300) and then used as the bottom offset.
        float ratio = 1136f / ScreenUtils.NativeHeight;
        float keyboardHeight = GetKeyboardHeight() * ratio;
        if (keyboardHeight > 0)
        {
            keyboardHeight -= 100f;
        }
        m_rectTransform.offsetMin = new Vector2(m_rectTransform.offsetMin.x, keyboardHeight);
    }

    /// <summary>
    /// Returns 0, so UIInputChange sets the bottom offset to 0.
    /// </summary>
    float GetKeyboardHeight()
	{
        return 0f;
    }
}
