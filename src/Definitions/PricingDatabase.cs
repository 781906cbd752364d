/*
 * Holds the pricing table as a serialized list and looks entries up by Type. Each
 * PricingDefinition lists an amount per currency and reports only the ones in use as a dictionary.
 * The database is reached through the game manifest, and Init can swap in a new list.
 */
using System;
using System.Collections.Generic;
using MelriLor;
using MelriLor.FenbeLio;
using Definitions;
using UnityEngine;

public class PricingDatabase : ScriptableObject
{
    [SerializeField] private List<PricingDefinition> m_all = new List<PricingDefinition>();
    public List<PricingDefinition> All { get { return m_all; } }

    /// <summary>
    /// Casts the manifest's Pricing object; the explicit cast throws if that object is of another
    /// type.
    /// </summary>
    public static PricingDatabase Instance { get { return (PricingDatabase)GameManifest.Instance.Pricing; } }
    private static PricingDatabase s_instance = null;

    public void Init(List<PricingDefinition> all)
    {
        // Keeps the given list itself rather than a copy, so later changes by the caller show
        // here.
        m_all = all;
    }

    public PricingDefinition GetDefinition(string identifier)
    {
        // Matches on Type and returns the first hit, or null.
        return m_all.Find(s => s.Type == identifier);
    }
}

namespace Definitions
{
    [Serializable]
    public class PricingDefinition
    {
        /// <summary>
        /// This is the key that PricingDatabase.GetDefinition matches.
        /// </summary>
        public string Type = null;
        public int PremiumCurrency = default(int);
        public int SoftCurrency = default(int);
        public int SocialCurrency = default(int);
        public int AllianceCurrency = default(int);
        public int AllianceMaterial = default(int);
        public int FactionKeysRed = default(int);
        public int FactionKeysBlue = default(int);
        public int FactionKeysGreen = default(int);
        public int FactionKeysDark = default(int);
        public int FactionKeysLight = default(int);
        public int PotionsHealth = default(int);
        public int PotionsXP = default(int);
        public int PotionsBoost = default(int);
        public int CleanupTokens = default(int);
        public int MapStar = default(int);
        public int EventTokensDaily = default(int);
        public int EventTokensWeekly = default(int);
        public int EventTokensAlliance = default(int);

        /// <summary>
        /// Builds a new dictionary on every read, holding only currencies with a positive amount.
        /// Example: PremiumCurrency 50 with every other field 0 gives one entry, Premium → 50; a
        /// definition of all zeros gives an empty dictionary.
        /// </summary>
        public Dictionary<CurrencyType, int> ActiveCurrencies
        {
            get 
            {
                Dictionary<CurrencyType, int> currencies = new Dictionary<CurrencyType, int>();
                AddCurrency(CurrencyType.Premium, PremiumCurrency, currencies);
                AddCurrency(CurrencyType.Soft, SoftCurrency, currencies);
                AddCurrency(CurrencyType.Social, SocialCurrency, currencies);
                AddCurrency(CurrencyType.Alliance, AllianceCurrency, currencies);
                AddCurrency(CurrencyType.AllianceMaterial, AllianceMaterial, currencies);
                AddCurrency(CurrencyType.FactionKeysRed, FactionKeysRed, currencies);
                AddCurrency(CurrencyType.FactionKeysBlue, FactionKeysBlue, currencies);
                AddCurrency(CurrencyType.FactionKeysGreen, FactionKeysGreen, currencies);
                AddCurrency(CurrencyType.FactionKeysDark, FactionKeysDark, currencies);
                AddCurrency(CurrencyType.FactionKeysLight, FactionKeysLight, currencies);
                AddCurrency(CurrencyType.PotionsHealth, PotionsHealth, currencies);
                AddCurrency(CurrencyType.PotionsXP, PotionsXP, currencies);
                AddCurrency(CurrencyType.PotionsBoost, PotionsBoost, currencies);
                AddCurrency(CurrencyType.CleanupTokens, CleanupTokens, currencies);
                AddCurrency(CurrencyType.MapStar, MapStar, currencies);
                AddCurrency(CurrencyType.EventTokensDaily, EventTokensDaily, currencies);
                AddCurrency(CurrencyType.EventTokensWeekly, EventTokensWeekly, currencies);
                AddCurrency(CurrencyType.EventTokensAlliance, EventTokensAlliance, currencies);

                return currencies;
            }
        }

        /// <summary>
        /// dict[type] = value overwrites, so two calls with one type keep the last positive value.
        /// </summary>
        void AddCurrency(CurrencyType type, int value, Dictionary<CurrencyType, int> dict)
        {
            // Zero and negative amounts are dropped, so the keys are exactly the currencies this
            // price uses.
            if(value > 0)
            {
                dict[type] = value;
            }
        }
    }
}
