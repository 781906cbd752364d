/*
 * Server response holding reward messages, starting as an empty list.
 */
using System.Collections.Generic;

namespace MM.Online
{
    public class UserEventRewards : ServerResponse
    {
        public List<Message> RewardMessages = new List<Message>();
    }
}
