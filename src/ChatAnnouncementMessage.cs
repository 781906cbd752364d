/*
 * A chat message that also carries announcement text, written to and read from the shared
 * dictionary form under the "an" key alongside the sender fields that the base class handles.
 */
using System;
using System.Collections.Generic;

public class ChatAnnouncementMessage : ChatMessage
{
    public const string KeyAnnouncement = "an";
    public string Announcement;

    public ChatAnnouncementMessage(long userId, string userAlias, string portraitMonsterID, int portraitMonsterTier, string announcement)
        : base(userId, userAlias, portraitMonsterID, portraitMonsterTier)
    {
        Announcement = announcement;
    }
    public ChatAnnouncementMessage(Dictionary<string, object> rawdata)
        : base(rawdata)
    {
        // The indexer throws if the key is absent; a null value becomes an empty string through
        // Convert.ToString.
        Announcement = Convert.ToString(rawdata[KeyAnnouncement]);
    }

    public override Dictionary<string, object> GetJson()
    {
        Dictionary<string, object> json = base.GetJson();
        json[KeyAnnouncement] = Announcement;
        return json;
    }
}
