/*
 * Keeps alliance perk, level and league definitions, plus lists of board layout and background
 * IDs, in one Unity asset that is reached through the game manifest. The setters replace whole
 * lists. Lookups search by perk ID, level number or league identifier, or index leagues by a
 * number that starts at 1. A level entry counts as granting a perk when any of its four alliance
 * skill IDs is non-empty, and both perk queries below use that test.
 */
using Definitions;
using MM.Online.Models;
using System.Collections.Generic;
using UnityEngine;

public class AllianceDatabase : ScriptableObject
{
    private static AllianceDatabase s_instance = null;

    [SerializeField]
    List<PerkDefinition> m_perks = new List<PerkDefinition>();
    [SerializeField]
    List<AllianceLevelDefinition> m_levels = new List<AllianceLevelDefinition>();
    [SerializeField]
    List<AllianceLeagueDefinition> m_leagues = new List<AllianceLeagueDefinition>();
    [SerializeField]
    List<string> m_boardLayouts = new List<string>();
    [SerializeField]
    List<string> m_backgroundIDs = new List<string>();
    
    /// <summary>
    /// Returns the asset held by GameManifest.Instance rather than the static field.
    /// </summary>
    public static AllianceDatabase Instance
    {
        get
        {
            return GameManifest.Instance.AllianceDatabase;
        }
    }
    
    public List<PerkDefinition> AlliancePerks
    {
        get
        {
            return m_perks;
        }
    }

    public List<AllianceLevelDefinition> AllianceLevels
    {
        get
        {
            return m_levels;
        }
    }

    public List<string> BoardLayouts
    {
        get
        {
            return m_boardLayouts;
        }
    }

    public List<string> BackgroundIDs
    {
        get
        {
            return m_backgroundIDs;
        }
    }

    public int LeagueCount
    {
        get
        {
            return m_leagues.Count;
        }
    }

    /// <summary>
    /// Stores the caller's list itself, so later changes to that list show through AlliancePerks;
    /// SetLevels and SetLeagues work the same way.
    /// </summary>
    public void SetPerks(List<PerkDefinition> definitions)
    {
        m_perks = definitions;
    }

    /// <summary>
    /// List.Find returns the first perk whose PerkID matches, or null when none does; GetLevel and
    /// the string overload of GetLeague follow the same rule.
    /// </summary>
    public PerkDefinition GetPerk(string identifier)
    {
        return m_perks.Find(s => s.PerkID == identifier);
    }

    public void SetLevels(List<AllianceLevelDefinition> definitions)
    {
        m_levels = definitions;
    }

    public AllianceLevelDefinition GetLevel(int level)
    {
        return m_levels.Find(s => s.Level == level);
    }

    public void SetLeagues(List<AllianceLeagueDefinition> definitions)
    {
        m_leagues = definitions;
    }

    public AllianceLeagueDefinition GetLeague(string leagueIdentifier)
    {
        return m_leagues.Find(s => s.LeagueIdentifier == leagueIdentifier);
    }

    /// <summary>
    /// League numbers start at 1, so league 1 reads m_leagues[0]; 0, or a number above LeagueCount,
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public AllianceLeagueDefinition GetLeague(int league)
    {
        return m_leagues[league - 1];
    }
    
    /// <summary>
    /// Picks the lowest level strictly above level that names any skill ID, then resolves only that
    /// entry's AllianceSkillID1. If only IDs 2–4 are set there, or ID1 is not a known perk, the
    /// method does not look further and returns null with -1. Example: entries at 3 (ID1 P1) and 5
    /// (ID1 P2), level 3 gives P2 at 5.
    /// </summary>
    public PerkDefinition GetNextPerkDefinition(int level, out int perkAwardedAtLevel)
    {
        AllianceLevelDefinition foundLevel = null;
        foreach (var allianceLevel in m_levels)
        {
            if (allianceLevel.Level > level)
            {
                if (!(string.IsNullOrEmpty(allianceLevel.AllianceSkillID1) && string.IsNullOrEmpty(allianceLevel.AllianceSkillID2) && string.IsNullOrEmpty(allianceLevel.AllianceSkillID3) && string.IsNullOrEmpty(allianceLevel.AllianceSkillID4)))
                {
                    // Keeps the smaller level, so the result does not depend on list order.
                    if (foundLevel == null || foundLevel.Level > allianceLevel.Level)
                        foundLevel = allianceLevel;
                }
            }
        }

        if (foundLevel != null && !string.IsNullOrEmpty(foundLevel.AllianceSkillID1))
        {
            var perk = GetPerk(foundLevel.AllianceSkillID1);
            if (perk != null)
            {
                perkAwardedAtLevel = foundLevel.Level;
                return perk;
            }
        }
        
        perkAwardedAtLevel = -1;

        return null;
    }

    /// <summary>
    /// Returns, in list order, every level entry at or below level that has any skill ID set; the
    /// list is empty when nothing matches.
    /// </summary>
    public List<AllianceLevelDefinition> GetPerksUnlocked(int level)
    {
        List<AllianceLevelDefinition> result = new List<AllianceLevelDefinition>();
        foreach (var allianceLevel in m_levels)
        {
            if (allianceLevel.Level <= level)
            {
                if (!(string.IsNullOrEmpty(allianceLevel.AllianceSkillID1) && string.IsNullOrEmpty(allianceLevel.AllianceSkillID2) && string.IsNullOrEmpty(allianceLevel.AllianceSkillID3) && string.IsNullOrEmpty(allianceLevel.AllianceSkillID4)))
                {
                    result.Add(allianceLevel);
                }
            }
        }
        return result;
    }
}
