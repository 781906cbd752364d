/*
 * A chat message recording that a user was kicked, storing the kicked user's id under "kuid"
 * separately from the sending user's id.
 */
using System;
using System.Collections.Generic;

public class ChatKickMessage : ChatMessage
{
    public const string KeyKickedUserId = "kuid";
    public long KickedUserId;

    public ChatKickMessage(long userId, string userAlias, string portraitMonsterID, int portraitMonsterTier, long kickedUserId)
        : base(userId, userAlias, portraitMonsterID, portraitMonsterTier)
    {
        KickedUserId = kickedUserId;
    }

    public ChatKickMessage(Dictionary<string, object> rawdata)
        : base(rawdata)
    {
        // The indexer throws when "kuid" is missing; Convert.ToInt64 takes whatever boxed numeric
        // type the parser produced.
        KickedUserId = Convert.ToInt64(rawdata[KeyKickedUserId]);
    }

    public override Dictionary<string, object> GetJson()
    {
        Dictionary<string, object> json = base.GetJson();
        json[KeyKickedUserId] = KickedUserId;
        return json;
    }
}
