/*
 * Base for chat messages, holding the sender's id, alias and portrait monster and turning them
 * into a dictionary keyed by short strings and back. Each subclass calls the base constructor and
 * GetJson and then adds its own key, so the keys must all differ or one value overwrites another.
 * IsMine and Index are not serialised; IsMine is set afterwards by comparing the sender with the
 * current user.
 */
using MelriLor.FenbeLio;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class ChatMessage : IChatMessage
{
    public const string KeyUserID = "uid";
    public const string KeyUserAlias = "ua";
    public const string KeyPostraitMonsterID = "pmi";
    public const string KeyPostraitMonsterTier = "pmt";

    public long UserID;
    public string PortraitMonsterID;
    public int PortraitMonsterTier;
    public string UserAlias;
    public bool IsMine;
    public int Index { get; set; }

    public ChatMessage(long userId, string userAlias, string portraitMonsterID, int portraitMonsterTier)
    {
        UserID = userId;
        UserAlias = userAlias;
        PortraitMonsterID = portraitMonsterID;
        PortraitMonsterTier = portraitMonsterTier;
    }
    /// <summary>
    /// Each sender field is read from the raw data under its own key through TryGetTypedValue.
    /// </summary>
    public ChatMessage(Dictionary<string, object> rawdata)
    {
        rawdata.TryGetTypedValue(KeyUserID, out UserID);
        rawdata.TryGetTypedValue(KeyUserAlias, out UserAlias);
        rawdata.TryGetTypedValue(KeyPostraitMonsterID, out PortraitMonsterID);
        rawdata.TryGetTypedValue(KeyPostraitMonsterTier, out PortraitMonsterTier);
    }

    /// <summary>
    /// This must be called after construction for each message, since neither constructor sets
    /// IsMine.
    /// </summary>
    public void SetIsMineEqual(long currentUserID)
    {
        IsMine = UserID == currentUserID;
    }

    /// <summary>
    /// Subclasses add their own entries to the dictionary this returns, so it is built fresh on
    /// each call.
    /// </summary>
    public virtual Dictionary<string, object> GetJson()
    {
        Dictionary<string, object> json = new Dictionary<string, object>();
        json[KeyUserID] = UserID;
        json[KeyUserAlias] = UserAlias;
        json[KeyPostraitMonsterID] = PortraitMonsterID;
        json[KeyPostraitMonsterTier] = PortraitMonsterTier;
        return json;
    }
}
