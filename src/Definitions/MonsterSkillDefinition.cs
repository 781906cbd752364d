/*
 * Shared table row linking a slot identifier to its skill type string, the Skill it names and a
 * gem type; MonstersDatabase compares SkillType with ACTIVE, PASSIVE and BOARD.
 */
namespace Definitions
{
    [System.Serializable]
    public class MonsterSkillDefinition
    {
        public string Identifier;
        public string SkillType;
        public string Skill;
        public string GemType;
        /// <summary>
        /// Set by MonstersDatabase.ConstructMonsterSkills on each monster's own copy.
        /// </summary>
        public int TierUnlocked = 0;

        public override string ToString()
        {
            return string.Format("Id: {0}, Type: {1}, Skill: {2}, GemType: {3}", Identifier, SkillType, Skill, GemType);
        }
    }
}
