/*
 * A chat message recording that a user joined, storing the joined user's id under "juid" in
 * addition to the sender fields that the base class serialises.
 */
using System;
using System.Collections.Generic;

public class ChatJoinMessage : ChatMessage
{
    public const string KeyJoinedUserId = "juid";
    public long JoinedUserId;

    public ChatJoinMessage(long userId, string userAlias, string portraitMonsterID, int portraitMonsterTier)
        : base(userId, userAlias, portraitMonsterID, portraitMonsterTier)
    {
        // The sender is the user who joined, so both ids are the same when the message is built
        // locally.
        JoinedUserId = userId;
    }

    public ChatJoinMessage(Dictionary<string, object> rawdata)
        : base(rawdata)
    {
        // Convert.ToInt64 accepts any boxed numeric type that a parser may produce, and the
        // indexer throws if "juid" is missing.
        JoinedUserId = Convert.ToInt64(rawdata[KeyJoinedUserId]);
    }

    public override Dictionary<string, object> GetJson()
    {
        Dictionary<string, object> json = base.GetJson();
        json[KeyJoinedUserId] = JoinedUserId;
        return json;
    }
}
