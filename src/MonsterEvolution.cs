/*
 * Static helpers that classify a monster's evolution progress. They compare its tier and its
 * training finish time against the computed server time, and check whether it has enough shards to
 * evolve.
 */
using System;
using Definitions;
using MM.Online;
using MelriLor.FenbeLio;

public class MonsterEvolution
{
    public enum State
    {
        // Don't have any order doesn't matter
        NotTraining,
        Training,
        // Evolve Not Started
        FinishedTraining,

        // Want to evolve max tier
        MaxTier,

        Count,
        /// <summary>
        /// An alias sharing NotTraining's value, so the two compare equal.
        /// </summary>
        None = NotTraining,
    }

    public static State GetEvolutionState(MonsterDefinition definition)
    {
        // Without a service manager there is no server time, so every monster reads as not
        // training, even at max tier.
        if (CoreObjectManager.ServiceManager == null)
        {
            return State.NotTraining;
        }

        var timeService = Services.TimeService;

        DateTime serverTime = timeService.ComputedCurrentServerTime;

        if (definition.Evo.Tier >= MonstersDatabase.Instance.GetMaxTier())
        {
            return State.MaxTier;
        }

        // DateTime.MinValue marks that training was never started; IsTraining uses the same
        // marker.
        if (definition.TrainingFinishTime == DateTime.MinValue)
        {
            return State.NotTraining;    
        }

        if (definition.TrainingFinishTime > serverTime)
        {
            return State.Training;
        }

        // A finish time exactly equal to the server time matches neither branch and falls through
        // to NotTraining.
        if (definition.TrainingFinishTime < serverTime)
        {
            return State.FinishedTraining;
        }

        return State.NotTraining;
    }

    /// <summary>
    /// Checks if the evolution process has been started
    /// </summary>
    public static bool IsTraining(MonsterDefinition definition)
    {
        return !definition.TrainingFinishTime.Equals(DateTime.MinValue);
    }

    public static bool ReadyToEvolve(MonsterDefinition definition)
    {
        if (definition.Type.Shards < definition.Evo.ShardCount) return false;
        if (definition.Evo.Tier >= MonstersDatabase.Instance.GetMaxTier()) return false;

        return true;
    }

    public static bool CanAffordTraining(MonsterDefinition definition)
    {
        return true;
    }

    public static bool CanAffordToSkipTraining(MonsterDefinition definition)
    {
        return true;
    }
}
