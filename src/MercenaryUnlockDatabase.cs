/*
 * Unity asset holding mercenary unlock rows and the level and tier ranges for each player level,
 * reached through the game manifest. Setters replace whole lists. The monster pool filters unlock
 * rows by usability and level. The stats lookup wants an exact player-level match, and falls back
 * to the last row for levels above it.
 */
using Definitions;
using MM.Online.Models;
using System.Collections.Generic;
using UnityEngine;

public class MercenaryUnlockDatabase : ScriptableObject
{
    private static MercenaryUnlockDatabase s_instance = null;

    [SerializeField]
    List<MercenaryUnlockDefinition> m_unlock = new List<MercenaryUnlockDefinition>();
    [SerializeField]
    List<MercenaryStatsDefinition> m_levelTier = new List<MercenaryStatsDefinition>();

    /// <summary>
    /// Returns the asset held by GameManifest.Instance rather than the static field.
    /// </summary>
    public static MercenaryUnlockDatabase Instance
    {
        get
        {
            return GameManifest.Instance.Mercenaries;
        }
    }

    public List<MercenaryUnlockDefinition> MercenaryUnlocks
    {
        get
        {
            return m_unlock;
        }
    }

    public List<MercenaryStatsDefinition> MercenaryLevelTiers
    {
        get
        {
            return m_levelTier;
        }
    }

    public void SetUnlock(List<MercenaryUnlockDefinition> definitions)
    {
        m_unlock = definitions;
    }

    public void SetLevelTier(List<MercenaryStatsDefinition> definitions)
    {
        m_levelTier = definitions;
    }

    /// <summary>
    /// Keeps rows with UseAsMercenary set and MinLevelUnlocked at or below masterLevel, in list
    /// order. Example: rows needing 1, 5 and 10 at level 5 give the first two; an empty list comes
    /// back when none qualify.
    /// </summary>
    public List<MercenaryUnlockDefinition> GetAvailableMonsterPool(int masterLevel)
    {
        List<MercenaryUnlockDefinition> result = new List<MercenaryUnlockDefinition>();
        for (int i = 0; i < m_unlock.Count; ++i)
        {
            if(m_unlock[i].UseAsMercenary && m_unlock[i].MinLevelUnlocked <= masterLevel)
            {
                result.Add(m_unlock[i]);
            }
        }
        return result;
    }

    /// <summary>
    /// Exact match first. With rows for 1, 5 and 10: level 5 gives row 5, level 12 gives the last
    /// row (10), and level 3 gives null. The fallback only checks the last row, so the list is
    /// assumed to be in ascending order, and an empty list throws ArgumentOutOfRangeException.
    /// </summary>
    public MercenaryStatsDefinition GetMercTierLevelDefinition(int masterLevel)
    {
        for (int i = 0; i < m_levelTier.Count; ++i)
        {
            if(m_levelTier[i].PlayerLevel == masterLevel)
            {
                return m_levelTier[i];
            }
        }

        if(masterLevel > m_levelTier[m_levelTier.Count - 1].PlayerLevel)
        {
            return m_levelTier[m_levelTier.Count - 1];
        }

        return null;
    }
}
