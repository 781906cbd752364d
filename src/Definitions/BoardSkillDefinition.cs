/*
 * Serializable row for a board skill: identifier, type, target and stat reference. Multiplier is
 * nullable, so it may be absent.
 */
namespace Definitions
{
    [System.Serializable]
    public class BoardSkillDefinition
    {
        public string Identifier;
        public string LocalizationId;
        public string BoardSkillType;
        public string TargetObject;
        public string StatReference;
        public string StatTarget;
        public int? Multiplier;
    }   
}
