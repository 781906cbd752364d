/*
 * Stores the player's master level and experience from server updates, along with the levelling
 * definition for the current level, and raises MasterLevelChanged when the level goes up.
 */
using System;
using UnityEngine;

public class PlayerStateLevelling
{
    public System.Action<long, long> MasterLevelChanged = (long a, long b) => { };

    public long MasterLevel
    {
        get
        {
            return m_masterLevel;
        }
    }

    public long MasterExperience
    {
        get
        {
            return m_masterExperience;
        }
    }

    public Definitions.PlayerLevellingDefinition Definition
    {
        get { return m_levelling; }
    }

    private Definitions.PlayerLevellingDefinition m_levelling;
    private ObfuscatedLong m_masterLevel = 0;
    private ObfuscatedLong m_masterExperience = 0;

    public void OnServerPlayerLevelling(MM.Online.ServerPlayer serverPlayer)
    {
        long oldmasterLevel = m_masterLevel;
        m_masterLevel = serverPlayer.MasterLevel;
        m_masterExperience = serverPlayer.MasterExp;
        // The definition is looked up by the new level cast to int.
        m_levelling = Definitions.MonstersDatabase.Instance.GetPlayerLevelling((int)serverPlayer.MasterLevel);
        // Because the stored level starts at zero, the first update never fires the event. A drop
        // or an unchanged level does not fire it either, while going from 4 to 5 fires (4, 5).
        if (oldmasterLevel > 0 && serverPlayer.MasterLevel > oldmasterLevel)
        {
            MasterLevelChanged(oldmasterLevel, serverPlayer.MasterLevel);
        }
    }
}
