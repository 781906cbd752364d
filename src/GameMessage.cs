/*
 * Wraps a backend message as an inbox entry: the constructor reads its display text, link, reward
 * and flags out of the message data once, using the key names in GameMessageConstants, and keeps
 * the message for its GUID and expiry time. Entries sort with unread ones first, then by earliest
 * expiry. Reading and deleting update both this entry and the player's inbox held by
 * Singleton<PlayerState>.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.FenbeLio;
using Definitions;
using UnityEngine;

/// <summary>
/// Inbox entry shown to the player, built from a backend message and its data fields.
/// </summary>
public class GameMessage : IComparable<GameMessage>
{
    private Message m_message;

    public GameMessage(Message message, Inbox.GameMessageType type, bool isRead)
    {
        m_message = message;
        MessageType = type;
        IsRead = isRead;

        string value;
        // A missing or wrongly typed field leaves the text empty, while a missing URL stays null;
        // HasURL treats both null and empty as no link.
        Title = Helpers.TryGetTypedValue(message.Data, GameMessageConstants.Title, out value) ? value : string.Empty;
        Description = Helpers.TryGetTypedValue(message.Data, GameMessageConstants.Description, out value) ? value : string.Empty;
        Content = Helpers.TryGetTypedValue(message.Data, GameMessageConstants.Content, out value) ? value : string.Empty;
        URL = Helpers.TryGetTypedValue(message.Data, GameMessageConstants.URL, out value) ? value : null;
        // An empty reward string is skipped, so Reward stays null when there is no reward id.
        if (Helpers.TryGetTypedValue(message.Data, GameMessageConstants.Reward, out value) && !string.IsNullOrEmpty(value))
        {
            Reward = MonstersDatabase.Instance.GetReward(value);
        }

        int persistent;
        // Flags arrive as integers; any nonzero value counts as true, and a missing field counts
        // as false.
        PersistentUntilExpiry = Helpers.TryGetTypedValue(message.Data, GameMessageConstants.Persistent, out persistent) && persistent != 0;
        int hide;
        HideMessage = Helpers.TryGetTypedValue(message.Data, GameMessageConstants.Hide, out hide) && hide != 0;
    }

    public Inbox.GameMessageType MessageType { get; private set; }
    public string GUID { get { return m_message.GUID; } }
    public string Title { get; private set; }
    public string Description { get; private set; }
    public string Content { get; private set; }
    public string URL { get; private set; }
    public bool HasURL { get { return !string.IsNullOrEmpty(URL); } }
    public RewardDefinition Reward { get; private set; }
    public bool RewardClaimed { get; set; }
    public bool PersistentUntilExpiry { get; private set; }
    public bool HideMessage { get; private set; }
    public bool IsRead { get; private set; }
    public bool IsDeleted { get; private set; }

    public TimeSpan GetTimeRemaining()
    {
        TimeSpan remaining = m_message.ExpiryTime - MM.Online.Services.TimeService.ComputedCurrentServerTime;
        // Clamped so an expired message reports zero rather than a negative span.
        return remaining < TimeSpan.Zero ? TimeSpan.Zero : remaining;
    }

    public void FlagMessageAsRead()
    {
        IsRead = true;
        Singleton<PlayerState>.Instance.Inbox.ReadMessage(GUID);
    }

    public void FlagMessageAsDeleted()
    {
        IsDeleted = true;
        // Deleting marks the backend message read and removes this exact entry from the inbox
        // list, without going through Inbox.ReadMessage as FlagMessageAsRead does.
        m_message.MarkMessageRead();
        Singleton<PlayerState>.Instance.Inbox.Messages.Remove(this);
    }

    public void OpenURL()
    {
        if (HasURL)
        {
            Application.OpenURL(URL);
        }
    }

    public int CompareTo(GameMessage other)
    {
        // Example: an unread entry compared with a read one returns -1, so the unread one sorts
        // first; two entries with the same read state fall through to expiry order.
        if (IsRead != other.IsRead)
        {
            return IsRead ? 1 : -1;
        }
        return m_message.ExpiryTime.CompareTo(other.m_message.ExpiryTime);
    }

    public override string ToString()
    {
        return string.Format("GameMessage {0} ({1}) \"{2}\" read:{3}", GUID, MessageType, Title, IsRead);
    }
}

/// <summary>
/// Key names for the message data fields read by GameMessage's constructor, plus ids and id lists
/// for message types.
/// </summary>
public static class GameMessageConstants
{
    public const int VaultPayoutMessage = 3;
    public const int UpsellAnnouncementID = 4;
    public static readonly int[] AppAnnouncementWhiteList = { 0 };
    public static readonly int[] CustomerSupportWhiteList = { 1 };

    public const string Title = "title";
    public const string Description = "description";
    public const string Content = "content";
    public const string URL = "url";
    public const string Reward = "reward";
    public const string Persistent = "persistent";
    public const string Hide = "hide";

    public const string MasterLevelLock = "master_level_lock";
    public const string Bundle = "bundle";
    public const string ProductID = "product_id";
    public const string UpsellInterval = "upsell_interval";
    public const string PurchasedUpsellInterval = "purchased_upsell_interval";
    public const string RedirectToOffer = "redirect_to_offer";
    public const string OneOffPurchase = "one_off_purchase";
}
