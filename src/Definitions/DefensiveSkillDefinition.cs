/*
 * Defensive skill data: a trigger condition with a percentage, a turn delay and warnings, then the
 * effect, target element and tile shape or count.
 */
namespace Definitions
{    
    public class DefensiveSkillDefinition : SkillDefinition
    {
        public string TriggerCondition;
        public int TriggerPercentage;
        public int TurnDelay;
        public int TurnWarnings;

        public string EffectType;
        public Element.Type TargetElement;
        public bool IsShaped;
        public string StandardGemTypeShape;
        public int NumberOfTilesAffected;
    }
}
