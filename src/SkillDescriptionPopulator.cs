/*
 * Builds the localized description of an active or passive skill by turning each of its behaviours
 * into three numbers and passing them, formatted, as parameters to the translation keyed by the
 * skill's localization id plus "_DESC". The two public entry points first store the monster
 * definition and optional live monster in static fields. Every helper below reads those fields to
 * decide whether stat values come from the live monster, from base definition values, or are zero.
 * Because that state is static and overwritten on each entry call, a direct call to the public
 * GetBehaviorTypeValues uses whichever monster the last entry point stored.
 */
using MM;
using Fabric;
using MelriLor.Core;
using Blocks;
using Definitions;
using UnityEngine;

/// <summary>
/// Static functions for parsing and populating skill descriptions based on skill definitions.
/// </summary>
public static class SkillDescriptionPopulator
{
    /// <summary>
    /// Set by GetActiveDescription or GetPassiveDescription before any helper runs; when null,
    /// stat-based values and evade come out as 0.
    /// </summary>
    private static MonsterDefinition s_monsterDefinition;
    /// <summary>
    /// Optional live monster; when present, stats are read from it with upgrades applied instead of
    /// from the base definition.
    /// </summary>
    private static Monster s_monster;

    /// <summary>
    /// Each call replaces the shared static monster state before computing values, so the monster
    /// passed here governs every value below.
    /// </summary>
    public static string GetActiveDescription(ActivatedSkillDefinition skillDefinition, MonsterDefinition monsterDefinition, Monster monster = null)
    {
        s_monsterDefinition = monsterDefinition;
        s_monster = monster;

        float[] behaviorValues = GetBehaviorValues(skillDefinition);

        return CreateDescription(behaviorValues, skillDefinition.LocalizationId);
    }

    private static float[] GetBehaviorValues(ActivatedSkillDefinition definition)
    {
        // Nine slots give three per behaviour: behaviour i fills indices 3i to 3i+2, so the second
        // behaviour's turn count lands at index 5; slots of absent behaviours stay 0.
        float[] behaviorValues = new float[9];
        for (int i = 0; i < definition.Behaviour.Count; i++)
        {
            float[] values = GetBehaviorTypeValues(definition.Behaviour[i]);
            for (int j = 0; j < values.Length; j++)
            {
                // The offset uses the returned length, which is always 3, so slots follow
                // behaviour order.
                behaviorValues[i * values.Length + j] = values[j];
            }
        }

        return behaviorValues;
    }

    public static string GetPassiveDescription(PassiveSkillDefinition skillDefinition, MonsterDefinition monsterDefinition = null, Monster monster = null)
    {
		s_monsterDefinition = monsterDefinition;
        s_monster = monster;

        float[] behaviorValues = GetBehaviorValues(skillDefinition);

        return CreateDescription(behaviorValues, skillDefinition.LocalizationId);
    }

    private static float[] GetBehaviorValues(PassiveSkillDefinition definition)
    {
        // Same layout as the active version plus a tenth slot, so the trigger percentage is always
        // parameter 9 however many behaviours exist.
        float[] behaviorValues = new float[10];
        for (int i = 0; i < definition.Behaviour.Count; i++)
        {
            float[] values = GetBehaviorTypeValues(definition.Behaviour[i]);
            for (int j = 0; j < values.Length; j++)
            {
                behaviorValues[i * values.Length + j] = values[j];
            }
        }

        behaviorValues[9] = definition.TriggerPercentage;
        return behaviorValues;
    }

    private static string CreateDescription(float[] values, string localizationID)
    {
        // Every slot becomes a parameter, including zeros from unused slots, so the translation
        // always receives 9 parameters for active skills and 10 for passive ones.
        object[] parameters = new object[values.Length];
        
        for (int i = 0; i < values.Length; i++)
        {
            parameters[i] = LocalizationUtils.FormatNumber(values[i], "n0");
        }

        // A skill with localization id X is looked up as X_DESC, and its placeholders refer to the
        // slot positions built above.
        var res = Singleton<Localization>.Instance.TranslateWithParameter(string.Format("{0}_DESC", localizationID), parameters);
        return res;
    }

    #region Helper Methods

    public static float[] GetBehaviorTypeValues(SkillBehaviourDefinition definition)
    {
        // Slot 0 holds the absolute stat amount, slot 1 the multiplier as a percentage and slot 2
        // the duration in turns.
        float[] values = new float[3];
        // Branches are tested in a fixed order, so a behaviour with several valid affectors is
        // described by the first one only.
        if (definition.MaxHealthAffector.Valid)
        {
            values[0] = GetStatValue(definition.MaxHealthAffector, definition.MaxHealthAffector.Multiplier);
            values[1] = definition.MaxHealthAffector.Multiplier * 100;
        }
        else if (definition.CurrentHealthAffector.Valid)
        {
            values[0] = GetStatValue(definition.CurrentHealthAffector, definition.CurrentHealthAffector.Multiplier);
            values[1] = definition.CurrentHealthAffector.Multiplier * 100;

            // The sign is dropped here as well as in the loop at the end, which does the same for
            // all three slots.
            if (values[0] < 0)
                values[0] *= -1;
            if (values[1] < 0)
                values[1] *= -1;
        }
        else if (definition.DamageAffector.Valid)
        {
            // Example: a damage resolver with no live monster, base Damage 40 and multiplier 0.5
            // gives 20 in slot 0 and 50 in slot 1.
            values[0] = GetStatValue(definition.DamageAffector, definition.DamageAffector.Multiplier);
            values[1] = definition.DamageAffector.Multiplier * 100;
        }
        else if (definition.CritAffector.Valid)
        {
            values[0] = GetStatValue(definition.CritAffector, definition.CritAffector.Multiplier);
            values[1] = definition.CritAffector.Multiplier * 100;
        }
        else if (definition.ArmourAffector.Valid)
        {
            values[0] = GetStatValue(definition.ArmourAffector, definition.ArmourAffector.Multiplier);
            values[1] = definition.ArmourAffector.Multiplier * 100;
        }
        else if (definition.SkillChargeAffector.Valid)
        {
            // Skill charge is reported as the raw multiplier in both slots, without scaling to a
            // percentage.
            values[0] = definition.SkillChargeAffector.Multiplier;
            values[1] = definition.SkillChargeAffector.Multiplier;
        }
        else if (definition.Cleave > 0)
        {
            // Cleave and double strike fill only the percentage slot; slot 0 stays 0.
            values[1] = definition.Cleave * 100;
        }
        else if (definition.Evade > 0)
        {
            // Evade is shown as evade factor times critical chance times 100, capped at 50; for
            // example, Evade 2 with crit chance 0.3 gives 60, reported as 50.
            if (s_monsterDefinition == null)
            {
                values[0] = 0;
            }
            else if (s_monster != null)
            {
                //use monsters with upgrade applied
                var cc = definition.Evade * s_monster.Stats.CalculatedCriticalChance * 100;
                if (cc > 50)
                    cc = 50;
                values[0] = cc;
            }
            else
            {
                //use base monster values since client only
                var cc = definition.Evade * s_monsterDefinition.Critical * 100;
                if (cc > 50)
                    cc = 50;
                values[0] = cc;
            }
            // Both slots carry the same capped evade value.
            values[1] = values[0];
        }
        else if (definition.DoubleStrike > 0)
        {
            values[1] = definition.DoubleStrike * 100;
        }

        // Duration is filled for every behaviour, including ones that match no branch above.
        values[2] = GetNumberOfTurns(definition);
        // Negative amounts, multipliers or durations are shown as positive numbers.
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] < 0)
                values[i] *= -1;
        }

        return values;
    }

    /// <summary>
    /// Returns 0 when no monster definition was stored; otherwise returns the resolver's value
    /// times the multiplier, taken from the live monster if one was given and otherwise from base
    /// definition stats via GetResolverValue.
    /// </summary>
    private static float GetStatValue(Affector affector, float multiplier)
    {
        if (s_monsterDefinition == null)
        {
            return 0;
        }

        float value;
        if (s_monster != null)
        {
            value = affector.Resolver.GetValue(s_monster) * multiplier;
        }
        else
        {
            value = GetResolverValue(affector.Resolver) * multiplier;
        }

        return value;
    }

    private static float GetNumberOfTurns(SkillBehaviourDefinition definition)
    {
        float maxTurn = 1;
        if (definition.TurnOverride == BattleFlow.State.None)
        {
            maxTurn = 1;
        }
        else if (definition.TurnOverride != BattleFlow.State.AdversaryTurnEnd)
        {
            maxTurn = 2;
        }

        // Overrides other than None and AdversaryTurnEnd halve the count, so LastsForNumberOfTurns
        // 4 shows as 2; None and AdversaryTurnEnd keep the divisor at 1.
        return definition.LastsForNumberOfTurns / maxTurn;
    }

    /// <summary>
    /// Maps a resolver to a base stat of the stored definition by its runtime type: the three
    /// health-related resolvers all give MaxHealth, FixedValue gives 1 so the result equals the
    /// multiplier, and any other resolver gives 0.
    /// </summary>
    private static float GetResolverValue(IStatResolver<float> resolver)
    {
        if (resolver is MonsterDamageStat)
        {
            return s_monsterDefinition.Damage;
        }

        if (resolver is MonsterArmourStat)
        {
            return s_monsterDefinition.Armour;
        }

        if (resolver is MonsterCriticalStat)
        {
            return s_monsterDefinition.Critical;
        }

        if (resolver is MonsterMaxHealthStat)
        {
            return s_monsterDefinition.MaxHealth;
        }

        if (resolver is MonsterCurrentHealthStat)
        {
            return s_monsterDefinition.MaxHealth;
        }

        if (resolver is MonstertHealthLostStat)
        {
            return s_monsterDefinition.MaxHealth;
        }

        if (resolver is FixedValue)
        {
            return 1;
        }

        return 0f;
    }

    #endregion
}
