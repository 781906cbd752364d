/*
 * Serializable records for mercenaries. One holds an unlock row, with the monster, whether it may
 * be used and its minimum level. The other holds level and tier ranges for each player level.
 */
using System;

namespace Definitions
{
    [Serializable]
    public class MercenaryUnlockDefinition
    {
        public string MercenaryUnlock;
        public bool UseAsMercenary;
        public int MinLevelUnlocked;
    }

    [Serializable]
    public class MercenaryStatsDefinition
    {
        /// <summary>
        /// MercenaryUnlockDatabase finds a stats row by an exact match on this value.
        /// </summary>
        public int PlayerLevel;
        public int MercenaryLevelMin;
        public int MercenaryLevelMax;
        public int MercenaryTierMin;
        public int MercenaryTierMax;
    }
}
