/*
 * Serializable data record for one artefact. It holds its identifier, localization ID, passive
 * skill, selling price, level restriction, a rarity from three values, and an in-game flag.
 */
using System;
using UnityEngine;
using MelriLor.Core;

namespace Definitions
{
    [Serializable]
    public class ArtefactDefinition
    {
        public enum ArtefactRarity
        {
            common,
            rare,
            legendary
        }

        public string Identifier;
        public string LocalizationId;
        public PassiveSkillDefinition PassiveSkillDefinition;
        public PricingDefinition SellingCost;
        public int LevelRestriction;
        public ArtefactRarity Rarity;
        public bool InTheGame;
    }
}
