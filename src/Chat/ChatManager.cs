/*
 * Keeps one alliance chat connection open over Photon Chat and turns its traffic into a message
 * list and an online-friends list for the UI. Start waits for the player and then the alliance to
 * log in. It then captures the user's id, name and role and calls Connect. Once connected, the
 * client subscribes to a visible message channel and a hidden channel that carries only join
 * notices. Incoming payloads are dictionaries, and Chat.Factory sorts them by key into text,
 * announcement, join or kick messages. Disconnects are retried after a growing random delay, and
 * an accepted kick clears the alliance state and raises Kicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon.Chat;
using MM;
using MM.Online;
using MM.Online.Models;
using MM.Online.Requests;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using Alliance = MM.Online.Alliance;
using UnityEngine;

/// <summary>
/// Passed to ChatClient in Connect as its listener, so the explicit interface methods below are
/// where server events enter this class.
/// </summary>
public class ChatManager : Singleton<ChatManager>, IChatClientListener
{
    public enum State { Disconnected, Connecting, Connected };

    /// <summary>
    /// Used as the app id only when ConfigManager returns no ChatConfig.
    /// </summary>
    const string c_fallbackAppId = "YOUR_PHOTON_CHAT_APP_ID";
    /// <summary>
    /// Caps both the stored history requested on subscribe and the length of AllMessages, whose
    /// oldest entries are dropped first.
    /// </summary>
    const int c_historyQuantity = 50;
    /// <summary>
    /// The retry delay grows from this base. After a 3 second wait the next is drawn between 3 and
    /// 9, after 9 between 3 and 27, and it never exceeds c_retryDelayMax.
    /// </summary>
    const float c_retryDelayBase = 3;
    const float c_retryDelayMax = 30;

    public event Action ChatUpdated = delegate { };
    public event Action OnlineStatusUpdated = delegate { };
    public event Action Kicked = delegate { };
    public event Action<State> ConnectionStateChanged = delegate { };

    ChatClient m_client;
    long m_userId;
    string m_userAlias;
    string m_userRole;
    List<IChatMessage> m_allMessages = new List<IChatMessage>();
    /// <summary>
    /// Alliance member ids as strings, the same form used as chat user names, so they can be passed
    /// to AddFriends and matched against status update users.
    /// </summary>
    List<string> m_friends = new List<string>();
    List<string> m_friendsOnline = new List<string>();
    string m_channelMessages;
    string m_channelHidden;
    float m_retryDelay;
    /// <summary>
    /// Set in OnDisable so that OnDisconnected won't schedule a reconnect while the component is
    /// off.
    /// </summary>
    bool m_disabled;
    /// <summary>
    /// Set by HasBeenKicked and acted on by the next incoming batch in OnGetMessages; OnConnected
    /// resets it.
    /// </summary>
    bool m_wasKicked = false;

    PlayerService m_playerService;
    PlayerStateAlliance m_alliance;

    State m_connectionState;

    public List<IChatMessage> AllMessages { get { return m_allMessages; } }
    public List<string> OnlineUsers { get { return m_friendsOnline; } }
    public PlayerStateAlliance Alliance { get { return m_alliance; } }
    public State ConnectionState
    {
        get { return m_connectionState; }
        // Raises ConnectionStateChanged only on a real change, so setting the same state twice
        // fires once.
        set
        {
            if (m_connectionState != value)
            {
                m_connectionState = value;
                ConnectionStateChanged(m_connectionState);
            }
        }
    }

    #region Unity Functions
    /// <summary>
    /// Alliance events are hooked up only after the player service reports a login, because the
    /// alliance object is read from its PlayerState.
    /// </summary>
    private IEnumerator Start()
    {
        m_playerService = OnlineServiceManager.Instance.GetService<PlayerService>();
        yield return new WaitUntil(() => m_playerService.IsloggedIn == true);
        m_disabled = false;
        m_alliance = m_playerService.PlayerState.Alliance;
        m_alliance.AllianceLeave += OnAllianceLeave;
        m_alliance.AllianceInfoUpdated += OnAllianceInfoUpdated;
        StartCoroutine(WaitForAllianceServerInfo());
    }

    IEnumerator RefreshFriendsList()
    {
        PlayerState state = Singleton<PlayerState>.Instance;
        // Members are requested from the server only when the local list is empty; otherwise it
        // waits one frame and uses the cached list.
        if (state.Alliance.AllianceMembers.Count == 0)
        {
            yield return AllianceRequest.GetMembers();
        }
        else
        {
            yield return null;
        }

        List<AllianceMember> members = new List<AllianceMember>(state.Alliance.AllianceMembers);
        m_friends.Clear();
        foreach (AllianceMember member in members)
        {
            m_friends.Add(member.UserId.ToString());
        }

        // Registering friends makes the chat server report their presence through OnStatusUpdate,
        // which fills OnlineUsers.
        m_client.AddFriends(m_friends.ToArray());
    }

    /// <summary>
    /// m_disabled is set before disconnecting so that a following OnDisconnected does not start a
    /// retry.
    /// </summary>
    void OnDisable()
    {
        m_disabled = true;
        m_alliance.AllianceLeave -= OnAllianceLeave;
        m_alliance.AllianceInfoUpdated -= OnAllianceInfoUpdated;
        if (m_client != null)
            m_client.Disconnect();
    }
    #endregion

    private void OnAllianceInfoUpdated()
    {
        // Each alliance info update runs the wait-and-connect path again. Connect returns early
        // when a session is open or starting, so repeats do not open a second one.
        StartCoroutine(WaitForAllianceServerInfo());
    }

    IEnumerator WaitForAllianceServerInfo()
    {
        yield return new WaitUntil(() => m_alliance.IsLoggedIn == true);

        UserService userService = CoreObjectManager.ServiceManager.GetService<UserService>();
        m_userId = userService.CurrentUser.FenbeLioID;
        m_userAlias = userService.CurrentUser.Name;
        m_userRole = m_playerService.PlayerState.Alliance.PlayerRole.Name;
        Connect();
    }

    /// <summary>
    /// Drops friends, presence and history locally and then disconnects; whether OnDisconnected
    /// retries depends on the alliance still reporting a login.
    /// </summary>
    void OnAllianceLeave()
    {
        Log.DebugYellow("OnAllianceLeave");
        m_client.RemoveFriends(m_friends.ToArray());
        m_friends.Clear();
        m_friendsOnline.Clear();
        m_allMessages.Clear();
        m_client.Disconnect();
    }

    void Connect()
    {
        if (m_client == null)
            m_client = new ChatClient(this);

        // A new session may start only from an uninitialized or disconnected client that is not
        // already marked Connecting.
        if ((m_client.State != ChatState.Uninitialized && 
            m_client.State != ChatState.Disconnected) ||
            ConnectionState == State.Connecting)
            return;

        if (m_alliance == null || m_alliance.Alliance == null)
            return;

        // History is cleared because OnSubscribed replays each channel's stored messages after
        // connecting, which would otherwise duplicate entries.
        m_allMessages.Clear();

        m_channelMessages = m_alliance.Alliance.ChannelName;
        m_channelHidden = m_alliance.Alliance.ChannelHidden;
        MM.Log.DebugYellow("Connecting to chat... " + m_channelMessages);

        ConnectionState = State.Connecting;

        ChatConfig chatConfig = ConfigManager.Instance.GetConfig<ChatConfig>();
        string appID = chatConfig != null ? chatConfig.ChatAppId : c_fallbackAppId;
        // The user id string is the chat user name, so senders, friend names and private message
        // targets are all decimal user ids.
        m_client.Connect(appID, "1.0", new ExitGames.Client.Photon.Chat.AuthenticationValues(m_userId.ToString()));
        m_client.MessageLimit = c_historyQuantity;
    }

    /// <summary>
    /// On resume it reconnects only if no client exists or either side reports a disconnect. On
    /// pause it disconnects and sets the state field directly, which does not raise
    /// ConnectionStateChanged.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            if (m_client == null ||
                m_client.State == ChatState.Disconnected ||
                ConnectionState == State.Disconnected)
            {
                Connect();
            }
        }
        else
        {
            if (m_client != null)
                m_client.Disconnect();

            m_connectionState = State.Disconnected;
        }
    }

    /// <summary>
    /// ChatClient.Service sends, receives and dispatches listener callbacks, so the callbacks below
    /// run from this Update on the main thread.
    /// </summary>
    void Update()
    {
        if (m_client != null)
            m_client.Service();
    }

    #region Interaction API
    /// <summary>
    /// Outgoing messages carry the sender's id, alias and current helper monster id and tier; text
    /// messages also carry the role and go to the visible channel.
    /// </summary>
    public void SendTextMessage(string message)
    {
        string monsterId = Singleton<PlayerState>.Instance.Inventory.HelperMonster.MonsterIdentifier;
        int monsterTier = Singleton<PlayerState>.Instance.Inventory.HelperMonster.Type.Tier;
        ChatTextMessage chatMessage = new ChatTextMessage(m_userId, m_userAlias, m_userRole, monsterId, monsterTier, message);
        m_client.PublishMessage(m_channelMessages, chatMessage.GetJson());
    }

    /// <summary>
    /// The kick goes out as a private message addressed to the target's user id. The target decides
    /// in OnPrivateMessage whether to obey it.
    /// </summary>
    public void Kick(long userId)
    {
        string monsterId = Singleton<PlayerState>.Instance.Inventory.HelperMonster.MonsterIdentifier;
        int monsterTier = Singleton<PlayerState>.Instance.Inventory.HelperMonster.Type.Tier;
        ChatKickMessage kickMessage = new ChatKickMessage(m_userId, m_userAlias, monsterId, monsterTier, userId);
        m_client.SendPrivateMessage(userId.ToString(), kickMessage.GetJson());
    }

    /// <summary>
    /// Announces this user on the hidden channel so other members pick up its id in
    /// AddToFriendsList and start tracking its presence.
    /// </summary>
    void Joined()
    {
        string monsterId = Singleton<PlayerState>.Instance.Inventory.HelperMonster.MonsterIdentifier;
        int monsterTier = Singleton<PlayerState>.Instance.Inventory.HelperMonster.Type.Tier;
        ChatJoinMessage joinedMessage = new ChatJoinMessage(m_userId, m_userAlias, monsterId, monsterTier);
        m_client.PublishMessage(m_channelHidden, joinedMessage.GetJson());
    }
    #endregion

    /// <summary>
    /// senders and messages are parallel arrays, and each message must be a string-keyed
    /// dictionary. Hidden-channel entries only update friends, while the factory returns null for
    /// unknown kinds and those are dropped. With 48 stored and a batch of 5, the list reaches 53
    /// and the three oldest are removed.
    /// </summary>
    void AddToMessages(string channel, string[] senders, object[] messages)
    {
        for (int i = 0; i < senders.Length; i++)
        {
            Dictionary<string, object> rawData = (Dictionary<string, object>)messages[i];
            if (channel == m_channelHidden)
            {
                AddToFriendsList(Chat.Factory.GetJoinedMessage(rawData));
            }
            else
            {
                IChatMessage chatMessage = Chat.Factory.CreateMessage(rawData, m_userId);
                if (chatMessage != null)
                    m_allMessages.Add(chatMessage);
            }
        }

        while (m_allMessages.Count > c_historyQuantity)
        {
            m_allMessages.RemoveAt(0);
        }

        ChatUpdated();
    }

    void AddToFriendsList(ChatJoinMessage message)
    {
        if (message != null)
        {
            string id = message.JoinedUserId.ToString();
            // Only new ids are added, and the whole friends list is sent again each time.
            if (!m_friends.Contains(id))
            {
                m_friends.Add(message.JoinedUserId.ToString());
                m_client.AddFriends(m_friends.ToArray());
            }
        }
    }

    /// <summary>
    /// Announces the kick on the visible channel and only sets a flag. The teardown happens later,
    /// in OnGetMessages, when the next incoming batch arrives.
    /// </summary>
    void HasBeenKicked()
    {
        Log.DebugYellow("HasBeenKicked " + m_userId);
        string monsterId = Singleton<PlayerState>.Instance.Inventory.HelperMonster.MonsterIdentifier;
        int monsterTier = Singleton<PlayerState>.Instance.Inventory.HelperMonster.Type.Tier;
        ChatAnnouncementMessage announceMessage = new ChatAnnouncementMessage(m_userId, m_userAlias, monsterId, monsterTier, m_userAlias + " has been kicked");
        m_client.PublishMessage(m_channelMessages, announceMessage.GetJson());
        m_wasKicked = true;
    }

    /// <summary>
    /// Waits the current delay and then widens it for the following attempt; OnConnected resets it
    /// to the base after a success.
    /// </summary>
    IEnumerator RetryCoroutine()
    {
        yield return new WaitForSeconds(m_retryDelay);
        m_retryDelay = Mathf.Min(c_retryDelayMax, UnityEngine.Random.Range(c_retryDelayBase, m_retryDelay * c_retryDelayBase));
        Connect();
    }

    #region Interface API

    void IChatClientListener.DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
    {
        Log.DebugYellow("DebugReturn: {0} {1}", message, level);
    }

    /// <summary>
    /// Reconnects only while the component is enabled and the alliance still reports a login.
    /// </summary>
    void IChatClientListener.OnDisconnected()
    {
        Log.DebugYellow("OnDisconnected");
        ConnectionState = State.Disconnected;
        if (!m_disabled && m_playerService.PlayerState.Alliance.IsLoggedIn)
        {
            StartCoroutine(RetryCoroutine());
        }
    }

    /// <summary>
    /// Subscribes to both channels and asks for up to c_historyQuantity stored messages each. It
    /// then sets the online status, announces the join, refreshes friends and resets the retry
    /// delay.
    /// </summary>
    void IChatClientListener.OnConnected()
    {
        Log.DebugYellow("OnConnected");
        ConnectionState = State.Connected;
        m_wasKicked = false;
        m_client.Subscribe(new string[] { m_channelMessages, m_channelHidden }, c_historyQuantity);
        m_client.SetOnlineStatus(ChatUserStatus.Online, "I am online");
        Joined();
        StartCoroutine(RefreshFriendsList());
        m_retryDelay = c_retryDelayBase;
    }

    void IChatClientListener.OnChatStateChange(ChatState state)
    {
        Log.DebugYellow("Chat state changed to " + state.ToString());
    }

    /// <summary>
    /// When the kick flag is set, the arriving batch is stored first, and then everything is
    /// cleared, the alliance state is reset and Kicked is raised.
    /// </summary>
    void IChatClientListener.OnGetMessages(string channel, string[] senders, object[] messages)
    {
        AddToMessages(channel, senders, messages);
        if (m_wasKicked)
        {
            Singleton<PlayerState>.Instance.Alliance.ClearState();
            m_friends.Clear();
            m_friendsOnline.Clear();
            m_allMessages.Clear();
            m_client.Disconnect();
            Kicked();
        }
    }

    /// <summary>
    /// Feeds each channel's cached history into AddToMessages, which also routes hidden-channel
    /// join notices to the friends list.
    /// </summary>
    void IChatClientListener.OnSubscribed(string[] channels, bool[] results)
    {
        Log.DebugYellow("Subscribed");
        for (int i = 0; i < channels.Length; i++)
        {
            Log.Info("channels[i] {0}", channels[i]);
            string channel = channels[i];
            List<object> messages = m_client.PublicChannels[channel].Messages;
            List<string> senders = m_client.PublicChannels[channel].Senders;
            AddToMessages(channel, senders.ToArray(), messages.ToArray());
        }
    }

    void IChatClientListener.OnUnsubscribed(string[] channels)
    {
        Log.DebugYellow("Unsubscribed");
    }

    /// <summary>
    /// An Online status adds the user once, and any other status removes them. OnlineStatusUpdated
    /// fires on every update, whether or not the list changed.
    /// </summary>
    void IChatClientListener.OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
        Log.DebugYellow("OnStatusUpdate: user: {0} status: {1} msg: {2} message: {3}", user, status, gotMessage, message);
        if (status == ChatUserStatus.Online)
        {
            if (!m_friendsOnline.Contains(user))
                m_friendsOnline.Add(user);
        }
        else if (m_friendsOnline.Contains(user))
        {
            m_friendsOnline.Remove(user);
        }
        OnlineStatusUpdated();
    }

    /// <summary>
    /// Payloads without the kick key give null from the factory and are ignored.
    /// </summary>
    void IChatClientListener.OnPrivateMessage(string sender, object message, string channelName)
    {
        Log.DebugYellow("OnPrivateMessage: {0}", message);
        Dictionary<string, object> rawData = (Dictionary<string, object>)message;
        ChatKickMessage kickMessage = Chat.Factory.CreateKickedMessage(rawData);
        // Only a member whose role may kick this player is obeyed; the sender is the chat's own user id.
        if (kickMessage != null && kickMessage.KickedUserId == m_userId
            && AllianceMemberEntry.CanKick(m_alliance.GetMemberWithID(Convert.ToInt64(sender)), m_alliance.PlayerMember))
            HasBeenKicked();
    }
    #endregion
}

namespace Chat
{
    /// <summary>
    /// Sorts raw dictionaries by the key they hold and returns null for payloads that match none.
    /// </summary>
    public static class Factory
    {
        /// <summary>
        /// This static counter is never reset, so message indexes keep increasing across reconnects
        /// and history reloads.
        /// </summary>
        static int totalMessages = 0;

        public static IChatMessage CreateMessage(Dictionary<string, object> rawdata, long userId)
        {
            // A payload holding both keys is treated as text, because msg is checked first.
            if (rawdata.ContainsKey("msg"))
            {
                ChatTextMessage chatMessage = new ChatTextMessage(rawdata);
                chatMessage.SetIsMineEqual(userId);
                chatMessage.Index = totalMessages;
                totalMessages++;
                return chatMessage;
            }

            if (rawdata.ContainsKey("an"))
            {
                ChatAnnouncementMessage chatMessage = new ChatAnnouncementMessage(rawdata);
                chatMessage.Index = totalMessages;
                totalMessages++;
                return chatMessage;
            }

            return null;
        }

        public static ChatJoinMessage GetJoinedMessage(Dictionary<string, object> rawdata)
        {
            if (rawdata.ContainsKey("juid"))
            {
                ChatJoinMessage chatMessage = new ChatJoinMessage(rawdata);
                return chatMessage;
            }

            return null;
        }

        public static ChatKickMessage CreateKickedMessage(Dictionary<string, object> rawdata)
        {
            if (rawdata.ContainsKey("kuid"))
            {
                ChatKickMessage chatMessage = new ChatKickMessage(rawdata);
                return chatMessage;
            }

            return null;
        }
    }
}
