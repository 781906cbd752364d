/*
 * Builds the player's inbox from a batch of server messages and tracks which ones the player has
 * read. RefreshGameMessages clears the lists and loads the read GUIDs from private user state
 * once. It then sorts each message into vault payouts, an upsell announcement or a displayable
 * GameMessage, drops read GUIDs that are no longer in the inbox, and sorts the list. Next it
 * fetches reward-claimed status and waits for the upsell to initialise before raising
 * InboxRefreshed. ReadMessage and HasReadMessage rely on a refresh having loaded the read list
 * first, and reads are kept in memory until SaveReadMessages writes them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

public class PlayerStateInbox
{ 
    /// <summary>
    /// Both events default to empty delegates, so invoking them with no subscribers does not throw.
    /// </summary>
    public System.Action InboxRefreshed = ()=>{};
    public System.Action UserReadMessage = ()=>{};
    private List<GameMessage> m_messages = new List<GameMessage>(16);
    /// <summary>
    /// Vault payout messages never enter Messages; they are reported by HasArcPayoutMessage and
    /// consumed by ReadAllVaultPayoutMessages.
    /// </summary>
    private List<Message> m_vaultPayoutMessages = new List<Message>();
    /// <summary>
    /// Stays null until the first refresh loads it, so ReadMessage before any refresh would
    /// dereference null.
    /// </summary>
    private List<string> m_readMessages;
    private const string InboxKey = "inbox";
    private const string ReadMessagesKey = "r";
    private PrivateUserStateService m_userState;

    public List<GameMessage> Messages
    {
        get
        {
            return m_messages;
        }
    }

    public bool HasArcPayoutMessage
    {
        get
        {
            return m_vaultPayoutMessages.Count > 0;
        }
    }

    /// <summary>
    /// Fetched from the service manager on first use and cached for later calls.
    /// </summary>
    private PrivateUserStateService PrivateUserState
    {
        get
        {
            if (m_userState == null)
            {
                m_userState = CoreObjectManager.ServiceManager.GetService<PrivateUserStateService>();
            }

            return m_userState;
        }
    }

    /// <summary>
    /// A coroutine, so nothing happens until whoever drives it iterates it, and InboxRefreshed
    /// fires only at the very end.
    /// </summary>
    public IEnumerator RefreshGameMessages (List<Message> fenbeLioMessages)
    {
        m_messages.Clear ();
        m_vaultPayoutMessages.Clear();

        // Loaded only once per instance, so later refreshes keep in-memory reads that have not
        // been saved yet.
        if (m_readMessages == null) LoadReadMessages ();

        CreateGameMessages(fenbeLioMessages);
        // Must follow CreateGameMessages because it compares against m_messages; with read list
        // {A, B} and inbox {A}, B is removed.
        RemoveOldReadMessages ();

        m_messages.Sort ();

		// Only messages carrying a reward need a claimed status from the server.
		List<string> guids = new List<string>();
		for (int i = 0; i < m_messages.Count; i++)
		{
			GameMessage message = m_messages[i];
			if (message.Reward != null)
			{
				guids.Add(message.GUID);
			}
		}
		MM.Online.GetInboxRewardStatusRequest rewardStatus = MM.Online.Inbox.GetInboxRewardStatus(guids);

		yield return rewardStatus;

		// If no request object came back, every RewardClaimed keeps the value the message was
		// built with.
		if (rewardStatus != null)
		{
			for (int i = 0; i < m_messages.Count; i++)
			{
				GameMessage message = m_messages[i];
				if (message.Reward == null)
				{
					continue;
				}

				bool claimed = false;
				// TryGetValue leaves claimed false when the GUID is missing from the reply, so
				// such rewards count as unclaimed.
				rewardStatus.MessageRewardStatus.TryGetValue(message.GUID, out claimed);
				message.RewardClaimed = claimed;
			}
		}

        yield return SceneSingleton<UpsellManager>.Instance.InitialiseUpsell();
        InboxRefreshed ();
    }

    private void CreateGameMessages(List<Message> fenbeLioMessages)
    {
        // Resetting first means an upsell survives only if this batch contains an announcement;
        // with several, each SetUpsell call runs in list order.
        SceneSingleton<UpsellManager>.Instance.ResetUpsell();

        for (int i = 0; i < fenbeLioMessages.Count; ++i)
        {
            Message message = fenbeLioMessages[i];

            if(message.RecipientType == Message.MessageRecipientType.User && message.Type == GameMessageConstants.VaultPayoutMessage)
            {
                MM.Log.DebugYellow("Payout message yay!");

                m_vaultPayoutMessages.Add(message);
                continue;
            }

            if(message.RecipientType == Message.MessageRecipientType.Game && message.Type == GameMessageConstants.UpsellAnnouncementID)
            {
                MM.Log.DebugYellow("Upsell announcement message yay!");

                SceneSingleton<UpsellManager>.Instance.SetUpsell(message);
                continue;
            }

            // Anything that is neither a payout nor an upsell must match a whitelist to be shown.
            Inbox.GameMessageType messageType = DetermineMessageType(message);

            // NumMessageTypes acts as the no-match result; such messages are logged and left out
            // of the inbox.
            if (messageType != Inbox.GameMessageType.NumMessageTypes)
            {
                GameMessage gameMessage = new GameMessage(message, messageType, HasReadMessage(message.GUID));
                Log.Debug(gameMessage.ToString());

                Messages.Add(gameMessage);
            }
            else
            {
                Log.Warning("This message is not a known type! GUID: " + message.GUID);
            }
        }
    }

    /// <summary>
    /// A Game-recipient type is checked only against the announcement whitelist, and a
    /// User-recipient type only against the support whitelist. For example, a User message whose
    /// type appears only on the announcement list returns NumMessageTypes.
    /// </summary>
    private Inbox.GameMessageType DetermineMessageType(Message message)
    {
        Inbox.GameMessageType messageType = Inbox.GameMessageType.NumMessageTypes;

        if (message.RecipientType == Message.MessageRecipientType.Game &&
            Array.Exists(GameMessageConstants.AppAnnouncementWhiteList, element => element == message.Type))
        {
            messageType = Inbox.GameMessageType.AppAnnouncement;
        }
        else if (message.RecipientType == Message.MessageRecipientType.User &&
            Array.Exists(GameMessageConstants.CustomerSupportWhiteList, element => element == message.Type))
        {
            messageType = Inbox.GameMessageType.CustomerSupport;
        }
        

        return messageType;
    }

    private void LoadReadMessages() {
        // Starts empty, so with no stored inbox data or no read key every message counts as
        // unread.
        m_readMessages = new List<string>();

        object inboxData = PrivateUserState.GetUserStateData(InboxKey);
        if (inboxData != null)
        {
            Dictionary<string, object> stateData = inboxData as Dictionary<string, object>;
            IList<object> viewed = null;
            if (Helpers.TryGetTypedValue(stateData, ReadMessagesKey, out viewed))
            {
                for (int i = 0; i < viewed.Count; i++)
                {
                    // Entries that are not strings are added as null by the as cast.
                    m_readMessages.Add (viewed[i] as string);
                }
            }
        }
    }

    public void SaveReadMessages() {
        // Skipped when nothing has been loaded, so saving before the first refresh does not
        // overwrite stored reads with an empty list.
        if (m_readMessages != null)
        {
            Dictionary<string, object> inboxData = new Dictionary<string, object>();

            // Stores a separate list, so later ReadMessage calls that change m_readMessages do not
            // alter the stored state.
            List<string> readMessagesCopy = new List<string>(m_readMessages.Count);
			for (int i = 0; i < m_readMessages.Count; ++i)
			{
				readMessagesCopy.Add(m_readMessages[i]);
			}
            inboxData.Add(ReadMessagesKey, readMessagesCopy);

            PrivateUserState.SetUserStateData(InboxKey, inboxData);
            PrivateUserState.Synchronise(null, false);
        }
    }

    private void RemoveOldReadMessages() {
        // Loops over a copy because removing from m_readMessages while indexing it would skip
        // entries.
        List<string> oldReadMessages = new List<string>();
        oldReadMessages.AddRange(m_readMessages);

        for (int i = 0; i < oldReadMessages.Count; i++) {
            // Search through current inbox message list for the contents
            GameMessage message = m_messages.Find(x => x.GUID == oldReadMessages[i]);
            if (message == null) {
                m_readMessages.Remove(oldReadMessages[i]);
            }
        }
    }

    private bool HasReadMessage(string guid) {
        bool hasRead = m_readMessages.Contains(guid);
        return hasRead;
    }

    public void ReadMessage(string guid) {
        // Duplicate GUIDs are ignored, so UserReadMessage fires only on a message's first read.
        if (!m_readMessages.Contains(guid))
        {
            m_readMessages.Add(guid);
            UserReadMessage.Invoke();
        }
    }

    /// <summary>
    /// Counts each message's IsRead flag as set when the message was built during the last refresh.
    /// </summary>
    public int GetUnreadMessages() {
        int unreadMessages = 0;

        for (int i = 0; i < Messages.Count; ++i)
        {
            GameMessage gameMessage = Messages[i];

            if (!gameMessage.IsRead)
            {
                unreadMessages++;
            }
        }

        return unreadMessages;
    }

    public void ReadAllVaultPayoutMessages()
    {
        foreach(Message m in m_vaultPayoutMessages)
        {
            m.MarkMessageRead();
        }

        // After this, HasArcPayoutMessage is false until a later refresh finds payout messages
        // again.
        m_vaultPayoutMessages.Clear();
    }
}
