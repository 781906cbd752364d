/*
 * Stores per-user seen flags in PrivateUserStateService under keys built by GetKey, each made of a
 * prefix, a type tag and an identifier. A missing value reads as new, so items show as new until
 * marked; marking writes false and saves the store locally. Skill tiers use one int per monster
 * holding SeenSkills bits, set by MarkSeen and tested by HasSeen. Parse turns a skill's list
 * position into one of those bits.
 */
using Definitions;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using System;
using UnityEngine;

/// <summary>
/// logic for working out where to show red dots for unviewed content
/// </summary>
public static class Badges
{
    /// <summary>
    /// One bit per tier, from bit 0 for Tier1 to bit 6 for Tier7, combined and stored as an int;
    /// None is zero.
    /// </summary>
    [Flags]
    public enum SeenSkills
    {
        None = 0,
        Tier1 = 1 << 0,
        Tier2 = 1 << 1,
        Tier3 = 1 << 2,
        Tier4 = 1 << 3,
        Tier5 = 1 << 4,
        Tier6 = 1 << 5,
        Tier7 = 1 << 6,
    }

    /// <summary>
    /// Filled on the first use of PrivateUserState and reused after that.
    /// </summary>
    static PrivateUserStateService m_privateUserState;


    /// <summary>
    /// Starts with an empty delegate, so Invoke has a target when nobody is subscribed.
    /// </summary>
    public static System.Action MonsterBadgeUpdated = delegate { };


    static PrivateUserStateService PrivateUserState
    {
        get
        {
            if (m_privateUserState == null)
            {
                m_privateUserState = CoreObjectManager.ServiceManager.GetService<PrivateUserStateService>();
            }
            return m_privateUserState;
        }
    }

    /// <summary>
    /// True when the wallet can afford the price definition looked up by that identifier.
    /// </summary>
    public static bool HasSurplusGacha()
    {
        var definition = PricingDatabase.Instance.GetDefinition("gacha_social");
        return PlayerState.Instance.Wallet.CanAfford(definition);
    }

    #region Monsters
    public static bool MonsterIsNew(MonsterDefinition definition)
    {
        // Tier 0 monsters, helpers and the one listed identifier never count as new.
        if (definition.Type.Tier == 0 || definition.HelperType != HelperType.None || definition.MonsterIdentifier == "DJINN_DAMAGE_FIRE_WARRIOR")
        {
            return false;
        }

        string key = GetNewMonsterKey(definition.Identifier);

        object data = PrivateUserState.GetUserStateData(key);

        // A missing entry means the monster was never marked, so it is new. A stored value is
        // converted back to bool.
        return data == null ? true : Convert.ToBoolean(data);
    }

    public static void MarkMonsterSeen(MonsterDefinition definition)
    {
        if (definition.Type.Tier == 0 || definition.HelperType != HelperType.None)
        {
            return;
        }

        // For the identifier that MonsterIsNew excludes, wasNew is false, so nothing is written.
        bool wasNew = MonsterIsNew(definition);

        if (wasNew)
        {
            string key = GetNewMonsterKey(definition.Identifier);
            PrivateUserState.SetUserStateData(key, false);
            // Each mark saves at once, so marking a batch saves once per item.
            PrivateUserState.StoreLocalDataLocally();

            // Raised only when the flag actually changes, so repeated marks fire it once.
            MonsterBadgeUpdated.Invoke();
        }
    }
    #endregion

    #region Artefacts
    public static bool GetAnyNewArtefacts()
    {
        // Stops at the first new artefact. An empty collection gives false.
        foreach(var item in PlayerState.Instance.Artefacts)
        {
            if (ArtefactIsNew(item))
            {
                return true;
            }
        }

        return false;
    }

    static string GetNewArtefactKey(long artefactIdentifier)
    {
        return GetKey("a:new:" + artefactIdentifier);
    }

    public static bool ArtefactIsNew(Artefact definition)
    {
        string key = GetNewArtefactKey(definition.Identifier);

        object data = PrivateUserState.GetUserStateData(key);

        return data == null ? true : Convert.ToBoolean(data);
    }

    public static void MarkArtefactSeen(Artefact definition)
    {
        // Writes only while the artefact is still new. Unlike the monster mark, no event is
        // raised.
        bool wasNew = ArtefactIsNew(definition);

        if (wasNew)
        {
            string key = GetNewArtefactKey(definition.Identifier);
            PrivateUserState.SetUserStateData(key, false);
            PrivateUserState.StoreLocalDataLocally();
        }
    }
    #endregion

    #region Gacha pool
    public static bool HasNewThingInGachaPool()
    {
        // With no stored value the pool counts as new, until MarkNewThingInGachaPool(false) runs.
        object data = PrivateUserState.GetUserStateData(GetKey("g:new"));

        return data == null ? true : Convert.ToBoolean(data);
    }

    /// <summary>
    /// Can set the flag back to true, unlike the monster and artefact marks, which only write
    /// false.
    /// </summary>
    public static void MarkNewThingInGachaPool(bool isNew)
    {
        PrivateUserState.SetUserStateData(GetKey("g:new"), isNew);
        PrivateUserState.StoreLocalDataLocally();
    }
    #endregion

    #region key
    static string GetNewMonsterKey(int monsterIdentifier)
    {
        return GetKey("m:new:" + monsterIdentifier);
    }

    static string GetSkillKey(int monsterIdentifier)
    {
        return GetKey("s:" + monsterIdentifier);
    }

    /// <summary>
    /// Every key shares this prefix. The type tags keep monster, artefact, skill and gacha keys
    /// apart even when a monster's new key and skill key use the same identifier.
    /// </summary>
    static string GetKey(string input)
    {
        string key = "bd:" + input;
        return key;
    }
    #endregion

    #region skill tiers
    /// <summary>
    /// Example: the stored value is 5 (Tier1|Tier3); a skill at index 2 gives 5 | 2 = 7, and the
    /// store is then saved. A skill that parses to None leaves the value unchanged but still writes
    /// and saves.
    /// </summary>
    public static void MarkSeen(MonsterDefinition definition, string skillIdentifier)
    {
        SeenSkills unviewedskill = Parse(definition, skillIdentifier);
        object stateData = PrivateUserState.GetUserStateData(GetSkillKey(definition.Identifier));

        int data = stateData == null ? 0 : Convert.ToInt32(stateData);
        SeenSkills viewedskills = (SeenSkills)data;
        viewedskills = SetFlag(viewedskills, unviewedskill);
        data = (int)viewedskills;
        PrivateUserState.SetUserStateData(GetSkillKey(definition.Identifier), data);
        PrivateUserState.StoreLocalDataLocally();
    }


    public static bool HasSeen(MonsterDefinition definition, string skillIdentifier)
    {
        SeenSkills unviewedskill = Parse(definition, skillIdentifier);

        // The skill at index 1 always counts as seen, so no read is needed.
        if (unviewedskill == SeenSkills.Tier1)
        {
            return true;
        }

        object stateData = PrivateUserState.GetUserStateData(GetSkillKey(definition.Identifier));
        int data = stateData == null ? 0 : Convert.ToInt32(stateData);
        SeenSkills viewedskills = (SeenSkills)data;

        // HasFlag with None is (x & 0) == 0, so a skill at index 0, past index 7 or missing from
        // the list counts as seen. Example: with 7 stored, index 4 gives 7 & 8 = 0, so it is not
        // seen.
        bool hasSeen = HasFlag(viewedskills, unviewedskill);
        return hasSeen;
    }

    static SeenSkills Parse(MonsterDefinition definition, string skillIdentifier)
    {
        // FindIndex returns -1 when the skill is absent. Only indices 1 to 7 map to a tier; index
        // 0 and every other value give None.
        int index = definition.Description.SkillIdentifiers.FindIndex(i => i == skillIdentifier);

        SeenSkills skill = SeenSkills.None;

        if (index == 1) 
        {
            skill = SeenSkills.Tier1;
        }
        if (index == 2)
        {
            skill = SeenSkills.Tier2;
        }
        if (index == 3)
        {
            skill = SeenSkills.Tier3;
        }
        if (index == 4)
        {
            skill = SeenSkills.Tier4;
        }
        if (index == 5)
        {
            skill = SeenSkills.Tier5;
        }
        if (index == 6)
        {
            skill = SeenSkills.Tier6;
        }
        if (index == 7)
        {
            skill = SeenSkills.Tier7;
        }

        return skill;
    }
    #endregion

    #region helpers
    static SeenSkills SetFlag(SeenSkills a, SeenSkills b)
    {
        return a | b;
    }

    static SeenSkills UnsetFlag(SeenSkills a, SeenSkills b)
    {
        return a & ~b;
    }

    static bool HasFlag(SeenSkills a, SeenSkills b)
    {
        return (a & b) == b;
    }

    static SeenSkills ToogleFlag(SeenSkills a, SeenSkills b)
    {
        return a ^ b;
    }
    #endregion
}
