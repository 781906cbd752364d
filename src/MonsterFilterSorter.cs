/*
 * Sorts monster lists for the selection screens, using filter settings that persist in player
 * settings storage. GetSortedList picks the caller's filter data or the stored settings, then
 * sorts a copy with SortList, which chains comparers in a fixed priority and returns the first
 * decisive result. Each comparer writes its verdict to the shared m_sortResult and returns true
 * only when it separates the two monsters, so SortList reads that field only right after a true
 * result. StoredData caches the loaded settings and writes any assigned value straight back to
 * storage.
 */
using System;
using System.Collections.Generic;
using Definitions;
using MM;
using MelriLor.Core;
using MelriLor.Core.Storage;

public class MonsterFilterSorter : Singleton<MonsterFilterSorter>
{
    /// <summary>
    /// These are the storage keys for each MonsterFilterData field; the presence of the
    /// ShowSortingOptions key also decides whether saved settings are loaded.
    /// </summary>
    private const string m_keyShowSortingOptions = "SORTING.ShowSortingOptions";
    private const string m_keyShowDisplayOptions = "SORTING.ShowDisplayOptions";
    private const string m_keyAscending          = "SORTING.Ascending";
    private const string m_keySortBy             = "SORTING.SortBy";
    private const string m_keyDisplayBy          = "SORTING.DisplayBy";

    /// <summary>
    /// Filter data for the sort in progress; the comparers read SortBy and Ascending from it.
    /// </summary>
    private MonsterFilterData m_data;
    /// <summary>
    /// Cache of the stored settings, loaded on the first read of StoredData or replaced by its
    /// setter.
    /// </summary>
    private MonsterFilterData m_savedData;
    private bool m_sortingChanged;
    private bool m_ignoreAttackers;
    private bool m_ignoreDefenders;
    /// <summary>
    /// Verdict of the last comparer: negative puts the first monster earlier, positive puts it
    /// later.
    /// </summary>
    private int m_sortResult;

    public MonsterFilterSorter()
    {
    }

    public List<MonsterDefinition> GetSortedList(List<MonsterDefinition> monsters, MonsterFilterData data = null, bool ignoreAttackers = false, bool ignoreDefenders = false)
    {
        // The ignore flags are kept in fields so that CompareAttackers and CompareDefenders can
        // read them during the sort.
        m_ignoreAttackers = ignoreAttackers;
        m_ignoreDefenders = ignoreDefenders;

        if (data == null)
        {
            var storedData = StoredData;
            // m_sortingChanged records whether the chosen settings differ from those used by the
            // previous call.
            m_sortingChanged = !storedData.CompareSortingData(m_data);
            m_data = storedData;
        }
        else
        {
            m_sortingChanged = !data.CompareSortingData(m_data);
            m_data = data;
        }


        // Sorting a copy leaves the caller's list in its original order; List.Sort is not stable,
        // so monsters that compare equal may come out in any order.
        var result = new List<MonsterDefinition>(monsters);
        result.Sort(SortList);

        return result;
    }

    public MonsterFilterData StoredData
    {
        get
        {
            if (m_savedData == null)
            {
                m_savedData = BuildStoredData();
            }

            // Each read returns a new MonsterFilterData constructed from the cache rather than the
            // cached instance; settings are persisted only through the setter.
            return new MonsterFilterData(m_savedData);
        }
        set
        {
            // The setter writes to storage first, then recaches the value.
            SaveDataToStorage(value);
            m_savedData = new MonsterFilterData(value);
        }
    }

    private MonsterFilterData BuildStoredData()
    {
        // If settings were never saved, defaults apply: sort by power, display names, and show
        // both option panels.
        if (!KeyValueStorage.Contains(m_keyShowSortingOptions))
        {
            return DefaultStoredData();
        }

        var data = new MonsterFilterData();

            data.ShowSortingOptions = PlayerSettingsStorage.GetBool(m_keyShowSortingOptions);
            data.ShowDisplayOptions = PlayerSettingsStorage.GetBool(m_keyShowDisplayOptions);
            data.Ascending          = PlayerSettingsStorage.GetBool(m_keyAscending);
            // The enum fields are stored as ints and cast back here.
            data.SortBy             = (MonsterFilterData.SortingOptions)PlayerSettingsStorage.GetInt(m_keySortBy, 0);
            data.DisplayBy          = (MonsterFilterData.DisplayOptions)PlayerSettingsStorage.GetInt(m_keyDisplayBy, 0);

        MM.Log.DebugYellow("Loaded Sorting Information");

        return data;
    }

    private MonsterFilterData DefaultStoredData()
    {
        var data = new MonsterFilterData();
            data.SortBy = MonsterFilterData.SortingOptions.Power;
            data.DisplayBy = MonsterFilterData.DisplayOptions.Name;
            data.ShowSortingOptions = true;
            data.ShowDisplayOptions = true;
        return data;
    }

    private void SaveDataToStorage(MonsterFilterData data)
    {
        PlayerSettingsStorage.SetBool(m_keyShowSortingOptions, data.ShowSortingOptions);
        PlayerSettingsStorage.SetBool(m_keyShowDisplayOptions, data.ShowDisplayOptions);
        PlayerSettingsStorage.SetBool(m_keyAscending         , data.Ascending);
        PlayerSettingsStorage.SetInt(m_keySortBy             , (int)data.SortBy);
        PlayerSettingsStorage.SetInt(m_keyDisplayBy          , (int)data.DisplayBy);
        PlayerSettingsStorage.Flush();

        MM.Log.DebugYellow("Saved Sorting Information");
    }

    private int SortList(MonsterDefinition monster, MonsterDefinition other)
    {
        // The priority is as follows. Monsters that can't be summoned go last, then raid attackers
        // and then raid defenders go after the rest. Monsters that have finished training come
        // first, summonable ones come before summoned ones, and ready-to-evolve ones come first.
        // Element or class is used when it is the sort key, and tier, level and shards come last.
        // If every comparer ties, 0 is returned.
        if (CompareNotReadyToBeSummoned(monster, other)) return m_sortResult;
        if (CompareAttackers(monster, other))            return m_sortResult;
        if (CompareDefenders(monster, other))            return m_sortResult;
        if (CompareCompletedEvolving(monster, other))    return m_sortResult;
        if (CompareReadyToBeSummoned(monster, other))    return m_sortResult;
        if (CompareReadyToEvolve(monster, other))        return m_sortResult;
        if (CompareElements(monster, other))             return m_sortResult;
        if (CompareClasses(monster, other))              return m_sortResult;
        if (ComparePowers(monster, other))               return m_sortResult;

        return 0;
    }

    private bool CompareCompletedEvolving(MonsterDefinition a, MonsterDefinition b)
    {
        // A monster whose evolution has finished training comes before one that hasn't; a tie
        // falls through with m_sortResult reset to 0.
        bool _a = (MonsterEvolution.GetEvolutionState(a) == MonsterEvolution.State.FinishedTraining);
        bool _b = (MonsterEvolution.GetEvolutionState(b) == MonsterEvolution.State.FinishedTraining);

        if (_a != _b)
        {
            if (_a)
            {
                m_sortResult = -1;
                return true;
            }
            else
            {
                m_sortResult = 1;
                return true;
            }
        }

        m_sortResult = 0;
        return m_sortResult != 0;
    }

    private bool CompareReadyToEvolve(MonsterDefinition a, MonsterDefinition b)
    {
        // Only monsters in the None evolution state that are ready to evolve are pulled forward.
        bool _a = MonsterEvolution.GetEvolutionState(a) == MonsterEvolution.State.None && MonsterEvolution.ReadyToEvolve(a);
        bool _b = MonsterEvolution.GetEvolutionState(b) == MonsterEvolution.State.None && MonsterEvolution.ReadyToEvolve(b);

        if (_a != _b)
        {
            if (_a)
            {
                m_sortResult = -1;
                return true;
            }
            else
            {
                m_sortResult = 1;
                return true;
            }
        }

        m_sortResult = 0;
        return m_sortResult != 0;
    }

    private bool CompareNotReadyToBeSummoned(MonsterDefinition a, MonsterDefinition b)
    {
        // A tier 0 monster with fewer shards than its evolution needs can't be summoned yet and
        // sorts after any monster that can, e.g. 3 of 10 shards puts it behind.
        bool _a = (a.Type.Tier == 0) && (a.Type.Shards < a.Evo.ShardCount);
        bool _b = (b.Type.Tier == 0) && (b.Type.Shards < b.Evo.ShardCount);

        if (_a != _b)
        {
            if (_a)
            {
                m_sortResult = 1;
                return true;
            }
            else
            {
                m_sortResult = -1;
                return true;
            }
        }

        m_sortResult = 0;
        return m_sortResult != 0;
    }

    private bool CompareReadyToBeSummoned(MonsterDefinition a, MonsterDefinition b)
    {
        var aState = a.Type.Tier;
        var bState = b.Type.Tier;

        // The only pairs decided here are a summoned monster against a tier 0 one with enough
        // shards, and the summonable one goes first; all other pairs tie.
        if (aState != 0)
        {
            if (bState != 0)
            {
                m_sortResult = 0;
                return false;
            }
            else if (b.Type.Shards >= b.Evo.ShardCount)
            {
                m_sortResult = 1;
                return true;
            }
            else
            {
                m_sortResult = 0;
                return false;
            }
        }
        else
        {
            if (bState != 0)
            {
                if (a.Type.Shards >= a.Evo.ShardCount)
                {
                    m_sortResult = -1;
                    return true;
                }
                else
                {
                    m_sortResult = 0;
                    return false;
                }
            }
        }

        m_sortResult = 0;
        return m_sortResult != 0;
    }

    private bool CompareCriticals(MonsterDefinition a, MonsterDefinition b)
    {
        float a_val = a.Type.CriticalChanceMultiplier * a.Subtype.Critical;
        float b_val = b.Type.CriticalChanceMultiplier * b.Subtype.Critical;

        // The float difference is reduced to its sign, which is flipped when sorting descending.
        m_sortResult = Ascending(a_val - b_val);
        return (m_sortResult != 0);
    }

    private bool CompareDamages(MonsterDefinition a, MonsterDefinition b)
    {
        float a_val = a.Type.DamageMultiplier * a.Subtype.Damage;
        float b_val = b.Type.DamageMultiplier * b.Subtype.Damage;

        m_sortResult = Ascending(a_val - b_val);
        return (m_sortResult != 0);
    }

    private bool CompareLevels(MonsterDefinition a, MonsterDefinition b)
    {
        // Raw int differences are returned as they are; ComparePowers sets their direction.
        m_sortResult = a.Subtype.Level - b.Subtype.Level;
        return (m_sortResult != 0);
    }

    private bool CompareTiers(MonsterDefinition a, MonsterDefinition b)
    {
        m_sortResult = a.Type.Tier - b.Type.Tier;
        return (m_sortResult != 0);
    }

    private bool CompareShards(MonsterDefinition a, MonsterDefinition b)
    {
        m_sortResult = a.Type.Shards - b.Type.Shards;
        return (m_sortResult != 0);
    }

    private bool CompareClasses(MonsterDefinition a, MonsterDefinition b)
    {
        if (m_data.SortBy != MonsterFilterData.SortingOptions.Class)
        {
            return false;
        }

        // Classes rank by the fixed table in SortOrderClass, e.g. STEALTH at 0 comes before TANK
        // at 6 when ascending.
        int aClassOrder = SortOrderClass(a.Subtype.Subtype);
        int bClassOrder = SortOrderClass(b.Subtype.Subtype);

        m_sortResult = Ascending(aClassOrder - bClassOrder);
        return (m_sortResult != 0);
    }

    private bool ComparePowers(MonsterDefinition a, MonsterDefinition b)
    {
        // Tier decides first, then level, then shards. In Power mode the direction follows
        // Ascending; in any other mode the sign is flipped so higher values come first. For
        // example, tiers 3 and 1 give 2, and outside Power mode that becomes -2, which puts the
        // tier 3 monster first.
        if (CompareTiers(a, b))
        {
            if (m_data.SortBy == MonsterFilterData.SortingOptions.Power)
            {
                m_sortResult = Ascending(m_sortResult);
            }
            else
            {
                m_sortResult = -m_sortResult;
            }
            return true;
        }
        if (CompareLevels(a, b))
        {
            if (m_data.SortBy == MonsterFilterData.SortingOptions.Power)
            {
                m_sortResult = Ascending(m_sortResult);
            }
            else
            {
                m_sortResult = -m_sortResult;
            }
            return true;
        }

        if (CompareShards(a, b))
        {
            if (m_data.SortBy == MonsterFilterData.SortingOptions.Power)
            {
                m_sortResult = Ascending(m_sortResult);
            }
            else
            {
                m_sortResult = -m_sortResult;
            }
            return true;
        }

        m_sortResult = 0;
        return false;
    }

    private bool CompareElements(MonsterDefinition a, MonsterDefinition b)
    {
        if (m_data.SortBy != MonsterFilterData.SortingOptions.Element)
        {
            return false;
        }

        // Element order follows the underlying values of the Element.Type enum, through CompareTo.
        int aElemOrder = a.Element.Identifier.CompareTo(b.Element.Identifier);
        m_sortResult = Ascending(aElemOrder);
        return (m_sortResult != 0);
    }

    private bool CompareDefenders(MonsterDefinition a, MonsterDefinition b)
    {
        // When defenders are ignored, false is returned without touching m_sortResult, which
        // SortList reads only after a true result.
        if (m_ignoreDefenders)
        {
            return false;
        }

        // A raid defender sorts after a non-defender; equal flags tie.
        if (a.IsRaidDefender == b.IsRaidDefender)
        {
            m_sortResult = 0;
        }
        else if (a.IsRaidDefender)
        {
            if (!b.IsRaidDefender)
            {
                m_sortResult = 1;
            }
        }
        else
        {
            if (b.IsRaidDefender)
            {
                m_sortResult = -1;
            }
        }

        return (m_sortResult != 0);
    }

    private bool CompareAttackers(MonsterDefinition a, MonsterDefinition b)
    {
        if (m_ignoreAttackers)
        {
            return false;
        }

        // A raid attacker sorts after a non-attacker, e.g. an attacker compared with a
        // non-attacker gives 1.
        if (a.IsRaidAttacker == b.IsRaidAttacker)
        {
            m_sortResult = 0;
        }
        else if (a.IsRaidAttacker)
        {
            if (!b.IsRaidAttacker)
            {
                m_sortResult = 1;
            }
        }
        else
        {
            if (b.IsRaidAttacker)
            {
                m_sortResult = -1;
            }
        }

        return (m_sortResult != 0);
    }

    private int SortOrderElement(Element element)
    {
        // Maps each element to a fixed rank; an unknown element logs a warning and ranks with Fire
        // at 0.
        switch (element.Identifier)
        {
            case Element.Type.Fire:     return 0;
            case Element.Type.Earth:    return 1;
            case Element.Type.Water:    return 2;
            case Element.Type.Light:    return 3;
            case Element.Type.Dark:     return 4;
        }

        MelriLor.Core.Log.Warning("MonsterFilterSorter: Unknown element: " + element);
        return 0;
    }

    private int SortOrderClass(string c)
    {
        // Matching ignores case through ToUpper; an unknown class logs an error and ranks with
        // STEALTH at 0, and a null class name would throw here.
        switch(c.ToUpper())
        {
            case "STEALTH":             return 0;
            case "CROWDCONTROLLER":     return 1;
            case "GLASSCANNON":         return 2;
            case "SPECIALIST":          return 3;
            case "SUPPORTHEALER":       return 4;
            case "SELFHEALER":          return 5;
            case "TANK":                return 6;
            case "WARRIOR":             return 7;
        }

        MelriLor.Core.Log.Error("MonsterFilterSorter: Unknown class: " + c);
        return 0;
    }

    private int Ascending(float value)
    {
        int result = 0;
        // Any value is reduced to -1, 0 or 1, then negated when m_data.Ascending is false:
        // Ascending(-3.5) gives -1 when ascending and 1 when descending.
        if (value < 0f)
        {
            result = -1;
        }
        else if (value > 0f)
        {
            result = 1;
        }

        if (!m_data.Ascending)
        {
            result *= -1;
        }

        return result;
    }
}
