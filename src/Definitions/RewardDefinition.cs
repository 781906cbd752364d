/*
 * Describes a reward as amounts of currencies, keys, potions and monster shards, plus a monster or
 * artefact identifier. Instances come from the Rewards table in MonstersDatabase or from
 * TryGetRewardFromData, which reads a string-keyed dictionary and returns null when it grants
 * nothing. Clone gives an independent copy, and ToString formats the amounts and identifiers into
 * one line.
 */
using System.Collections.Generic;


namespace Definitions
{
	[System.Serializable]
	public class RewardDefinition
	{
		/// <summary>
		/// This is the key that GetReward in MonstersDatabase matches.
		/// </summary>
		public string RewardIdentifier = null;
        public int SocialCurrency = default(int);
        public int SoftCurrency = default(int);
        public int PremiumCurrency = default(int);
        public int AllianceCurrency = default(int);
        public int AllianceMaterial = default(int);
        public int FactionKeysRed = default(int);
        public int FactionKeysBlue = default(int);
        public int FactionKeysGreen = default(int);
        public int FactionKeysLight = default(int);
        public int FactionKeysDark = default(int);
        public int PotionsHealth = default(int);
        public int PotionsXP = default(int);
        public int PotionsBoost = default(int);
        public string MonsterIdentifier = null;
        public int MonsterShards = default(int);
        public int MonsterRandomShards = default(int);
        public string ArtefactIdentifier = null;

		/// <summary>
		/// Copies every field one by one. All are ints or strings, so the clone shares nothing that
		/// can change under it.
		/// </summary>
		public RewardDefinition Clone()
		{
			RewardDefinition clone = new RewardDefinition();
			
            clone.RewardIdentifier = RewardIdentifier;
            clone.SocialCurrency = SocialCurrency;
            clone.SoftCurrency = SoftCurrency;
            clone.PremiumCurrency = PremiumCurrency;
            clone.AllianceCurrency = AllianceCurrency;
            clone.AllianceMaterial = AllianceMaterial;
            clone.FactionKeysRed = FactionKeysRed;
            clone.FactionKeysBlue = FactionKeysBlue;
            clone.FactionKeysGreen = FactionKeysGreen;
            clone.FactionKeysLight = FactionKeysLight;
            clone.FactionKeysDark =FactionKeysDark;
            clone.PotionsHealth = PotionsHealth;
            clone.PotionsXP = PotionsXP;
            clone.PotionsBoost = PotionsBoost;
            clone.MonsterIdentifier = MonsterIdentifier;
            clone.MonsterShards = MonsterShards;
            clone.MonsterRandomShards = MonsterRandomShards;
            clone.ArtefactIdentifier = ArtefactIdentifier;

			return clone;
		}
		
        public override string ToString()
        {
            // Null identifiers are printed as the word null instead of an empty gap.
            return string.Format("[RewardDefinition: RewardIdentifier:{0}, SocialCurrency:{1}, SoftCurrency:{2}, "
                + "PremiumCurrency:{3}, AllianceCurrency:{4}, AllianceMaterial:{5}, FactionKeysRed:{6}, FactionKeysBlue:{7}, "
                + "FactionKeysGreen:{8}, FactionKeysLight:{9}, FactionKeysDark:{10}, PotionsHealth:{11}, PotionsXP:{12}, PotionsBoost:{13}, "
                + "MonsterIdentifier:{14}, MonsterShards:{15}, ArtefactIdentifier:{16}]",
                RewardIdentifier == null ? "null" : RewardIdentifier,
                SocialCurrency,
                SoftCurrency,
                PremiumCurrency,
                AllianceCurrency,
                AllianceMaterial,
                FactionKeysRed,
                FactionKeysBlue,
                FactionKeysGreen,
                FactionKeysLight,
                FactionKeysDark,
                PotionsHealth,
                PotionsXP,
                PotionsBoost,
                MonsterIdentifier == null ? "null" : MonsterIdentifier,
                MonsterShards,
                ArtefactIdentifier == null ? "null" : ArtefactIdentifier
                );
        }

        /// <summary>
        /// Reads each known key into its field and counts the entries that grant something: a
        /// positive amount or a non-empty identifier. With no such entry it returns null.
        /// </summary>
        public static RewardDefinition TryGetRewardFromData(IDictionary<string, object> data)
        {
            // Starts from default values: zero amounts and null identifiers.
            RewardDefinition d = new RewardDefinition();
            // Counts granted items, not their total value; it is only tested against zero.
            int curretnyCount = 0;
            // A value that is read lands straight in its field through the out argument, even a
            // zero that is not counted.
            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "social_currency", out d.SocialCurrency) && d.SocialCurrency > 0)
            {
                ++curretnyCount;
            }

            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "soft_currency", out d.SoftCurrency) && d.SoftCurrency > 0)
            {
                ++curretnyCount;
            }

            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "premium_currency", out d.PremiumCurrency) && d.PremiumCurrency > 0)
            {
                ++curretnyCount;
            }

            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "alliance_currency", out d.AllianceCurrency) && d.AllianceCurrency > 0)
            {
                ++curretnyCount;
            }

            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "alliance_material", out d.AllianceMaterial) && d.AllianceMaterial > 0)
            {
                ++curretnyCount;
            }

            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "faction_keys_red", out d.FactionKeysRed) && d.FactionKeysRed > 0)
            {
                ++curretnyCount;
            }

            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "faction_keys_blue", out d.FactionKeysBlue) && d.FactionKeysBlue > 0)
            {
                ++curretnyCount;
            }

            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "faction_keys_green", out d.FactionKeysGreen) && d.FactionKeysGreen > 0)
            {
                ++curretnyCount;
            }

            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "faction_keys_light", out d.FactionKeysLight) && d.FactionKeysLight > 0)
            {
                ++curretnyCount;
            }

            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "faction_keys_dark", out d.FactionKeysDark) && d.FactionKeysDark > 0)
            {
                ++curretnyCount;
            }

            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "potions_health", out d.PotionsHealth) && d.PotionsHealth > 0)
            {
                ++curretnyCount;
            }

            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "potions_xp", out d.PotionsXP) && d.PotionsXP > 0)
            {
                ++curretnyCount;
            }

            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "potions_boost", out d.PotionsBoost) && d.PotionsBoost > 0)
            {
                ++curretnyCount;
            }

            // monster_shards is read only when a non-empty monster_id is present and adds nothing
            // to the count itself, so shards without a monster id are not a reward.
            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "monster_id", out d.MonsterIdentifier) && !string.IsNullOrEmpty(d.MonsterIdentifier))
            {
                MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "monster_shards", out d.MonsterShards);
                ++curretnyCount;
            }

            // Random shards count on their own, unlike monster_shards.
            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "monster_random_shards", out d.MonsterRandomShards) && d.MonsterRandomShards > 0)
            {
                ++curretnyCount;
            }

            // artefact_id counts when it is non-empty, like monster_id.
            if (MelriLor.FenbeLio.Helpers.TryGetTypedValue(data, "artefact_id", out d.ArtefactIdentifier) && !string.IsNullOrEmpty(d.ArtefactIdentifier))
            {
                ++curretnyCount;
            }

            // Example: {soft_currency: 100, potions_xp: 0} counts 1 and returns a reward with
            // SoftCurrency 100; {monster_shards: 5} alone counts 0 and returns null.
            if (curretnyCount == 0)
            {
                return null;
            }

            return d;
        }
    }
}
