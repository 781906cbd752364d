/*
 * Serializable data rows for alliances: one per alliance level, with its XP, five feature IDs and
 * four skill IDs, and one per league, with raid length, monster level cap, bonuses and stolen
 * percentage.
 */
using System;
using UnityEngine;

namespace Definitions
{
    [Serializable]
    public class AllianceLevelDefinition
    {
        public int Level;
        public int XP;
        public string FeatureID1;
        public string FeatureID2;
        public string FeatureID3;
        public string FeatureID4;
        public string FeatureID5;
        /// <summary>
        /// AllianceDatabase treats a level as granting a perk when any of these four is non-empty,
        /// but it only resolves AllianceSkillID1 as the next perk.
        /// </summary>
        public string AllianceSkillID1;
        public string AllianceSkillID2;
        public string AllianceSkillID3;
        public string AllianceSkillID4;
    }

    [Serializable]
    public class AllianceLeagueDefinition
    {
        /// <summary>
        /// AllianceDatabase.GetLeague(string) matches on this value.
        /// </summary>
        public string LeagueIdentifier;

        public float RaidLengthSeconds;

        public int RaidMonsterLevelCap;

        public float LeagueBonusRawArc;
        public float LeagueBonusSoftCurrency;
        public float LeagueBonusPremium;

        public float RawArcStolenPercentage;
    }
}
