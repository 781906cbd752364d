/*
 * Links a named stat to a multiplier and, once Unity has deserialized it, turns the name into a
 * stat resolver. A name may carry a targets_ prefix: UseTargetsStat detects it and the resolver
 * lookup strips it.
 */
using System;
using UnityEngine;
using AI;
using Definitions;
using Skills;

[Serializable]
public class Affector : ISerializationCallbackReceiver
{
    public string Stat;
    public float Multiplier;
    /// <summary>
    /// Not serialized, so OnAfterDeserialize rebuilds it from Stat; it stays null when Stat is
    /// empty.
    /// </summary>
    [NonSerialized] public IStatResolver<float> Resolver;

    public Affector(string stat, float multiplier)
    {
        this.Stat = stat;
        this.Multiplier = multiplier;
    }

    public bool Valid { get { return !string.IsNullOrEmpty(Stat); } }
    /// <summary>
    /// Matches "targets" anywhere in the name, not only as a prefix.
    /// </summary>
    public bool UseTargetsStat { get { return Stat.Contains("targets"); } }

    IStatResolver<float> GetStatResolver(string name)
    {
        // Example: targets_health becomes health and gets a current-health resolver; any name not
        // listed falls back to MonsterStubStat.
        name = name.Replace("targets_", string.Empty);

        if (name == "damage")
        {
            return new MonsterDamageStat();
        }
        if (name == "armour")
        {
            return new MonsterArmourStat();
        }
        if (name == "crit")
        {
            return new MonsterCriticalStat();
        }
        if (name == "max_health")
        {
            return new MonsterMaxHealthStat();
        }
        if (name == "health")
        {
            return new MonsterCurrentHealthStat();
        }
        if (name == "health_lost")
        {
            return new MonstertHealthLostStat();
        }
        if (name == "fixed_value")
        {
            return new FixedValue();
        }

        return new MonsterStubStat();
    }

    //ISerializationCallbackReceiver
    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        if (Valid)
        {
            Resolver = GetStatResolver(Stat);
        }
    }
}
