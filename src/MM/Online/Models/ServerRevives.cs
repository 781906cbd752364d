/*
 * Tracks free revives. The constructor registers OnRevivesReceived for "revives" messages. Each
 * message overwrites whichever of the two counters it carries, then always passes this object to
 * the player inventory.
 */
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
    /// <summary>
    /// Free revives left and when the next one comes, from the "revives" message.
    /// </summary>
    public class ServerRevives
    {
        public long RevivesRemaining;
        /// <summary>
        /// Stored as sent, with no conversion to a DateTime.
        /// </summary>
        public long NextAvailableEpoch;

        PlayerState m_state;

        public ServerRevives(PlayerState state)
        {
            m_state = state;

            Singleton<MessageDispatcher>.Instance.AddMessageHandler("revives", OnRevivesReceived);
        }

        public void OnRevivesReceived(IDictionary<string, object> revivesData)
        {
            long remaining, next;
            if (revivesData.TryGetTypedValue("remaining", out remaining))
                RevivesRemaining = remaining;
            if (revivesData.TryGetTypedValue("next", out next))
                NextAvailableEpoch = next;

            m_state.Inventory.OnServerRevives(this);
        }
    }
}
