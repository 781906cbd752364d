/*
 * A chat text message that carries the body, the sender's alliance rank and a send timestamp. A
 * message created locally stamps itself with the current server time, while one built from a raw
 * dictionary reads the same keys that GetJson writes, so the two forms round-trip. The raw epoch
 * value is kept for serialization, and a converted UTC date is kept for working out elapsed time
 * on display.
 */
using System;
using System.Collections.Generic;
using MelriLor.FenbeLio;
using static MM.Online.Services;

public class ChatTextMessage : ChatMessage
{
	public const string KeyMessage = "msg";
    public const string KeyAllianceRank = "ar";
	public const string KeyTimeSent = "ts";

	public string Message;
    public string AllianceRank;
	long m_timeSentRaw;
	DateTime m_timeSentDate;

    public ChatTextMessage(long userId, string userAlias, string allianceRank, string portraitMonsterID, 
		int portraitMonsterTier, string message)
    : base(userId, userAlias, portraitMonsterID, portraitMonsterTier)
    {
        Message = message;
        AllianceRank = allianceRank;
		m_timeSentRaw = TimeService.ComputedCurrentServerTimeRaw;
		m_timeSentDate = Helpers.EpochTimeToUTCTime(m_timeSentRaw);
    }

    public ChatTextMessage(Dictionary<string,object> rawdata)
    : base(rawdata)
    {
        Message = Convert.ToString(rawdata[KeyMessage]);
        AllianceRank = Convert.ToString(rawdata[KeyAllianceRank]);
		// The timestamp is read through Convert.ToInt32 and then widened into the long field.
		m_timeSentRaw = Convert.ToInt32(rawdata[KeyTimeSent]);
		m_timeSentDate = Helpers.EpochTimeToUTCTime(m_timeSentRaw);
    }

    public override Dictionary<string, object> GetJson()
    {
        Dictionary<string, object> data = base.GetJson();

        data[KeyMessage] = Message;
        data[KeyAllianceRank] = AllianceRank;

		data[KeyTimeSent] = m_timeSentRaw;

        return data;
    }

	public string FormattedTimePassed
    {
        get
        {
            TimeSpan timePassed = TimeService.ComputedCurrentServerTime.Subtract(m_timeSentDate);
            // Under one minute this shows the localized NOW text; a span of, say, five minutes is
            // formatted through ToReadableString instead.
            if (timePassed.TotalMinutes >= 1)
            {
                return timePassed.ToReadableString();
            }
            else
            { 
                return Localization.Instance.Translate("NOW");
            }
        }
    }
}
