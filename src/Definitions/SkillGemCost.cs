/*
 * Per-monster cost row. SkillCost is indexed by skill slot (tier) and PowerGemCost by standard
 * power-gem position.
 */
using System;
using System.Collections.Generic;

namespace Definitions
{
    [Serializable]
    public class SkillGemCost
    {
        public string Identifier;
        /// <summary>
        /// Both lists default to null and must be filled before either getter is used.
        /// </summary>
        public List<int> SkillCost = null;
        public List<int> PowerGemCost = null;

        public int GetStandardPowerGemCost(int index)
        {
            return PowerGemCost[index];
        }

        public int GetBoardSkillPowerGemCost(int tier)
        {
            return SkillCost[tier];
        }
    }
}
