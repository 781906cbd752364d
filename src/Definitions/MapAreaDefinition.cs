/*
 * Serializable definition of one map area (city) with its zones, unlock pricing key and
 * difficulty. Its display name falls back to the identifier when none is set. The difficulty text
 * is built by translating the difficulty's key and inserting it into a template. Node and star
 * totals are worked out from the zones on the first read and cached in nullable fields.
 */
using MM.Online.Models;
using MelriLor.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Definitions
{
    [Serializable]
    public class MapAreaDefinition
    {
        public int CityIndex;
        public string Identifier;
        [SerializeField]
        private string m_localizedName;
        public string UnlockPricingIdentifier;
        public List<MapZoneDefinition> Zones = new List<MapZoneDefinition>();
        public MapDifficulty Difficulty;

        public string LocalizedName
        {
            // An empty or null stored name makes the getter return Identifier.
            get { return string.IsNullOrEmpty(m_localizedName) ? Identifier : m_localizedName; }
            set { m_localizedName = value; }
        }

        /// <summary>
        /// Lookups through this table throw KeyNotFoundException for any MapDifficulty not listed
        /// here.
        /// </summary>
        public static readonly Dictionary<MapDifficulty, string> DifficultyIdentifiers = new Dictionary<MapDifficulty, string>
        {
            { MapDifficulty.Normal, "NORMAL" },
            { MapDifficulty.Hard, "HARD" },
            { MapDifficulty.Master, "MASTER" },
        };

        public string LocalizedDifficultyType
        {
            get
            {
                // Translates the difficulty's key first, then passes that text as the parameter of
                // the MAP_DIFFICULTY template.
                var difficultyString = Localization.Instance.Translate(MapAreaDefinition.DifficultyIdentifiers[this.Difficulty]);

                var parsedString = Localization.Instance.TranslateWithParameter("MAP_DIFFICULTY", difficultyString); 
                return parsedString; 
            }
        }

        private int? m_totalStars;
        /// <summary>
        /// Three stars per node, computed once: zones with 4 and 5 nodes give 9 nodes and 27 stars.
        /// </summary>
        public int TotalStars
        {
            get
            {
                if (!m_totalStars.HasValue)
                {
                    m_totalStars = 0;
                    m_totalStars = this.TotalNodes * 3;
                }

                return m_totalStars.Value;
            }
        }

        private int? m_totalNodes;
        /// <summary>
        /// Sums the node counts of all zones on the first read; later changes to Zones or their
        /// Nodes do not change the cached value.
        /// </summary>
        public int TotalNodes
        {
            get
            {
                if (!m_totalNodes.HasValue)
                {
                    m_totalNodes = 0;
                    for (int i = 0; i < this.Zones.Count; ++i)
                        m_totalNodes += this.Zones[i].Nodes.Count;
                }
                return m_totalNodes.Value;
            }
        }
    }
}
