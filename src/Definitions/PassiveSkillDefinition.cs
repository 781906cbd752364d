/*
 * Passive skill data with a trigger condition and percentage, a turn cooldown and a behaviour
 * list.
 */
using System.Collections.Generic;
using Definitions;

namespace Definitions
{
    public class PassiveSkillDefinition : SkillDefinition
    {
        public string LocalizationId;
        public string TriggerCodition;
        public float TriggerPercentage;
        public int TurnCooldown;

        public List<SkillBehaviourDefinition> Behaviour = new List<SkillBehaviourDefinition>();

        /// <summary>
        /// True when the identifier contains BOOST_ or RAID_ anywhere, not only at the start.
        /// </summary>
        public bool IsBoost { get { return Identifier.Contains("BOOST_") || Identifier.Contains("RAID_"); } }
    }
}
