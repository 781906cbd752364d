/*
 * Keeps the latest black market offer and updates it in place each time the dispatcher hands a
 * "black_market" message to OnBlackMarketReceived, which the constructor registers. A message may
 * update expiry, refresh counts, refresh cost and the slot table, and any key it omits leaves the
 * previous value. Listeners on OnBlackMarketAvailable are told after every message. IsAvailable
 * needs a non-empty slot table and an expiry later than the current server time.
 */
using System;
using System.Collections.Generic;
using Definitions;
using MelriLor.Core;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
    /// <summary>
    /// The black market offer from the "black_market" message: its slots ("p1".., "n1"..), expiry and
    /// refreshes.
    /// </summary>
    public class ServerBlackMarket
    {
        public class SlotItem
        {
            public RewardDefinition Reward;
            public PricingDefinition Pricing;
            public bool Purchased;
        }

        /// <summary>
        /// Starts with an empty delegate so it can be invoked without a null check when nobody has
        /// subscribed.
        /// </summary>
        public event Action OnBlackMarketAvailable = () => { };

        public DateTime ExpireTime { get; private set; }
        public int RefreshLeft { get; private set; }
        public int TotalRefreshCount { get; private set; }
        public PricingDefinition RefreshCost { get; private set; }

        public bool IsAvailable
        {
            get { return m_slots.Count > 0 && ExpireTime > Services.TimeService.ComputedCurrentServerTime; }
        }

        Dictionary<string, SlotItem> m_slots = new Dictionary<string, SlotItem>();

        public ServerBlackMarket()
        {
            Singleton<MessageDispatcher>.Instance.AddMessageHandler("black_market", OnBlackMarketReceived);
        }

        /// <summary>
        /// Returns null for an unknown slot id instead of throwing.
        /// </summary>
        public SlotItem GetSlot(string slotId)
        {
            SlotItem item;
            m_slots.TryGetValue(slotId, out item);
            return item;
        }

        public void OnBlackMarketReceived(IDictionary<string, object> data)
        {
            long expires;
            if (data.TryGetTypedValue("expires", out expires))
                ExpireTime = Helpers.EpochTimeToUTCTime(expires);

            int refreshLeft, refreshTotal;
            if (data.TryGetTypedValue("refresh_left", out refreshLeft))
                RefreshLeft = refreshLeft;
            if (data.TryGetTypedValue("refresh_total", out refreshTotal))
                TotalRefreshCount = refreshTotal;

            string refreshCost;
            if (data.TryGetTypedValue("refresh_cost", out refreshCost))
                RefreshCost = PricingDatabase.Instance.GetDefinition(refreshCost);

            IDictionary<string, object> slots;
            if (data.TryGetTypedValue("slots", out slots))
            {
                // The slot table is replaced only when "slots" is present. A message without it
                // keeps the old slots.
                m_slots.Clear();
                foreach (var kvp in slots)
                {
                    var slotData = kvp.Value as IDictionary<string, object>;
                    string reward, pricing;
                    // A slot needs both a "reward" id and a "pricing" id, or it is dropped. The
                    // "purchased" value is an int flag, and absent or 0 means not bought.
                    if (slotData != null && slotData.TryGetTypedValue("reward", out reward) && slotData.TryGetTypedValue("pricing", out pricing))
                    {
                        int purchased;
                        slotData.TryGetTypedValue("purchased", out purchased);
                        m_slots[kvp.Key] = new SlotItem
                        {
                            Reward = MonstersDatabase.Instance.GetReward(reward),
                            Pricing = PricingDatabase.Instance.GetDefinition(pricing),
                            Purchased = purchased != 0
                        };
                    }
                }
            }

            OnBlackMarketAvailable();
        }
    }
}
