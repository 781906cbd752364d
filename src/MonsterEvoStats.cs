/*
 * Fills a before-and-after stat panel for a monster evolution. The old values are rebuilt from the
 * monsters database for the context's old tier, shards and level, by multiplying the type's
 * multipliers with the subtype's base stats. The new values are read from the monster as it is
 * now. Critical chance is shown as a percentage with the "n" format, and the other stats as whole
 * numbers with "n0".
 */
using System;
using UnityEngine;

public class MonsterEvoStats : MonoBehaviour
{
    public UnityEngine.UI.Text      OldDamageValueText;
    public UnityEngine.UI.Text      OldArmourValueText;
    public UnityEngine.UI.Text      OldCriticalValueText;
    public UnityEngine.UI.Text      OldHealthValueText;
    
    public UnityEngine.UI.Text      NewDamageValueText;
    public UnityEngine.UI.Text      NewArmourValueText;
    public UnityEngine.UI.Text      NewCriticalValueText;
    public UnityEngine.UI.Text      NewHealthValueText;

    private MonsterEvolutionContext m_context;

    public void SetMonster(MonsterEvolutionContext context)
    {
        m_context = context;
        
        // Old stats go first; if their lookup fails it returns early, but the new stats are still
        // filled.
        SetupOldStats();
        SetupNewStats();
    }


    private void SetupOldStats()
    {
        var monster         = m_context.Monster;
        var monsters        = Definitions.MonstersDatabase.Instance;
        // The type lookup uses the old tier and shard count, while the subtype lookup uses the old
        // level.
        var monsterType     = monsters.GetType(monster.Type.Type, m_context.OldTier, m_context.OldShards);
        var monsterSubtype  = monsters.GetSubtype(monster.Subtype.Subtype, m_context.OldLevel);

        if (monsterType == null)
        {
            // A failed lookup only logs, leaving the old labels with whatever text they already
            // had.
            MelriLor.Core.Log.Debug("MD | MonsterEvoPopup - SetupOldStats() type is NULL");
            return;
        }

        if (monsterSubtype == null)
        {
            MelriLor.Core.Log.Debug("MD | MonsterEvoPopup - SetupOldStats() subType is NULL");
            return;
        }

        // Work out 'old' damage value
        float damage    = (monsterType.DamageMultiplier * monsterSubtype.Damage);
        // For example, a DamageMultiplier of 1.5 and a subtype Damage of 200 give 300, shown as
        // "300".
        OldDamageValueText.text = LocalizationUtils.FormatNumber(damage, "n0");
        
        // Work out 'old' armour value
        float armour        = (monsterType.ArmourDamageInverseMultiplier * monsterSubtype.Armour);
        // Armour uses the type's inverse multiplier in the same product form as damage.
        OldArmourValueText.text = LocalizationUtils.FormatNumber(armour, "n0");
        
        // Work out 'old' critical value
        float percentCrit           = (monsterType.CriticalChanceMultiplier * monsterSubtype.Critical) * 100;
        // Critical is a fraction, so 1.2 times 0.05 gives 0.06, which becomes 6 before the percent
        // sign is added.
        OldCriticalValueText.text   = LocalizationUtils.FormatNumber(percentCrit, "n") + "%";
        
        // Work out 'old' health value
        float baseHealth            = (monsterType.HealthMultiplier * monsterSubtype.Health);
        OldHealthValueText.text     = LocalizationUtils.FormatNumber(baseHealth, "n0");
    }
    
    private void SetupNewStats()
    {
        var monster             = m_context.Monster;
        NewDamageValueText.text = LocalizationUtils.FormatNumber(monster.Damage, "n0");
        NewArmourValueText.text = LocalizationUtils.FormatNumber(monster.Armour, "n0");
        // The critical value is also stored as a fraction and scaled by 100 to match the old
        // column.
        NewCriticalValueText.text   = LocalizationUtils.FormatNumber(monster.Critical * 100, "n") + "%";

        // Health is recomputed from the type multiplier and subtype base rather than read from the
        // monster, mirroring how the old health was derived.
        float newBaseHealth         = (monster.Type.HealthMultiplier * monster.Subtype.Health);
        NewHealthValueText.text     = LocalizationUtils.FormatNumber(newBaseHealth, "n0");
    }
}
