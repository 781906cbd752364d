/*
 * Holds currency balances and registers for "wallet" messages at construction. OnWalletReceived
 * overwrites each balance the message includes, leaves the others untouched, and then hands the
 * whole wallet to the player state's Wallet.
 */
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
    /// <summary>
    /// Currency balances from the "wallet" message; every message carries absolute values.
    /// </summary>
    public class ServerWallet
    {
        public long SoftCurrency;
        public long SocialCurrency;
        public long PremiumCurrency;
        public long AllianceCurrency;
        public long MonsterSummons;

        PlayerState m_state;

        public ServerWallet(PlayerState state)
        {
            m_state = state;

            Singleton<MessageDispatcher>.Instance.AddMessageHandler("wallet", OnWalletReceived);
        }

        public void OnWalletReceived(IDictionary<string, object> walletData)
        {
            // One out slot is reused for every key. A field is assigned only on a successful read,
            // so a value from one key never lands in another field.
            long value;
            if (walletData.TryGetTypedValue("soft", out value))
                SoftCurrency = value;
            if (walletData.TryGetTypedValue("social", out value))
                SocialCurrency = value;
            if (walletData.TryGetTypedValue("premium", out value))
                PremiumCurrency = value;
            if (walletData.TryGetTypedValue("alliance", out value))
                AllianceCurrency = value;
            if (walletData.TryGetTypedValue("summons", out value))
                MonsterSummons = value;

            // Called even when no known key was present, so the receiver may see unchanged
            // balances.
            m_state.Wallet.OnServerWalletUpdated(this);
        }
    }
}
