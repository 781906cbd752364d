/*
 * Static helpers that rebuild a monster's level and experience from before a battle, and decide
 * whether the post-battle bar is capped or visibly changed. Both read the DEFAULT leveling table
 * from the monsters database.
 */
using UnityEngine;
using Definitions;

public class ExperienceHelper
{
    public static MonsterLevelInfo GetLevelUpInfo(MonsterLevelInfo preBattleInfo, BattleResults.MonsterExperience battleExperience)
    {
        MonsterLevelInfo postMonsterExperience = new MonsterLevelInfo(preBattleInfo);

        int postMonsterLevel = battleExperience.Monster.Subtype.Level;
        int postMonsterExp = battleExperience.Monster.Exp;
        int xpRequired = MonstersDatabase.Instance.GetLeveling("DEFAULT", postMonsterLevel).XPRequired;

        if (postMonsterExp >= xpRequired)
            postMonsterExperience.Capped = true;
        else
            postMonsterExperience.Capped = false;


        if (preBattleInfo.Level != postMonsterLevel)
            postMonsterExperience.VisuallyChanged = true;
        else
        {
            // With the level unchanged, the bar changed only if pre-battle experience was below
            // the requirement. For example, with a requirement of 100 and 120 now after gaining
            // 30, the earlier value is 90, so true. Gaining 10 gives 110, so false.
            long preMonsterExp = postMonsterExp - battleExperience.ExperienceGained;
            if (preMonsterExp < xpRequired)
                postMonsterExperience.VisuallyChanged = true;
            else
                postMonsterExperience.VisuallyChanged = false;
        }

        return postMonsterExperience;
    }

    public static MonsterLevelInfo GetPreLevelUpInfo(MonsterDefinition monster, int experienceGained)
    {
        MonsterLevelInfo info = new MonsterLevelInfo();

        info.Level = monster.Subtype.Level;
        info.Experience = monster.Exp - experienceGained;
        info.Capped = monster.LevelCapped;
        info.VisuallyChanged = (experienceGained > 0);

        // Each step down a level adds that level's requirement back. For example, level 5 with 20
        // after gaining 50 gives -30, then level 4 needing 100 gives level 4 with 70.
        while (info.Experience < 0)
        {
            info.Level--;
            int xpRequired = MonstersDatabase.Instance.GetLeveling("DEFAULT", info.Level).XPRequired;
            info.Experience += xpRequired;
        }

        return info;
    }
}
