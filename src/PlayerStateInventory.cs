/*
 * Holds the player's potion counts, revive state and helper monster as reported by the server, and
 * checks prices against those counts. OnServerInventory copies the counts and resolves the helper
 * monster in the player's monster list, adding a new definition if none is found. It then raises
 * InventoryUpdated. OnServerRevives updates revive data without raising any event.
 */
using System;
using UnityEngine;
using MM.Online.Models;
using MelriLor.FenbeLio;

public class PlayerStateInventory
{
    public System.Action InventoryUpdated = () => { };

    public long HealthPotions { get; private set; }
    public long MonsterXpPotions { get; private set; }
    public long MonsterStatPotions { get; private set; }
    public long RevivesRemaining { get; private set; }
    public DateTime ReviveNextAvailable { get; private set; }
    public Definitions.MonsterDefinition HelperMonster { get; private set; }

    private PlayerState m_state;

    public PlayerStateInventory(PlayerState state)
    {
        m_state = state;
        // Starts at epoch zero, so the next revive time lies in the past until the server reports
        // one.
        ReviveNextAvailable = Helpers.EpochTimeToUTCTime(0);
    }

    public void OnServerInventory(ServerInventory serverInventory)
    {
        HealthPotions = serverInventory.HealthPotions;
        MonsterXpPotions = serverInventory.MonsterXpPotions;
        MonsterStatPotions = serverInventory.MonsterStatPotions;

        // A monster is created and added only when no existing one matches and CreateDefinition
        // succeeds; otherwise HelperMonster may end up null.
        Definitions.MonsterDefinition helper = m_state.Monsters.Find((Definitions.MonsterDefinition m) => m.Identifier == serverInventory.HelperMonster.Id);
        if (helper == null && serverInventory.HelperMonster.CreateDefinition(out helper))
        {
            m_state.Monsters.Add(helper);
        }
        HelperMonster = helper;
        InventoryUpdated();
    }

    public void OnServerRevives(ServerRevives serverRevives)
    {
        RevivesRemaining = serverRevives.RevivesRemaining;
        ReviveNextAvailable = Helpers.EpochTimeToUTCTime(serverRevives.NextAvailableEpoch);
    }

    /// <summary>
    /// Check that we have the required items to buy
    /// </summary>
    public bool CanAfford(Definitions.PricingDefinition pricing)
    {
        // Every potion cost must be covered; a cost of zero always passes.
        return HealthPotions >= pricing.PotionsHealth && MonsterXpPotions >= pricing.PotionsXP && MonsterStatPotions >= pricing.PotionsBoost;
    }

    /// <summary>
    /// How many times could we purchase this thing if we had enough resources
    /// </summary>
    public int CanAffordCount(Definitions.PricingDefinition pricing)
    {
        // Each positive cost caps the count at stock divided by cost, and a zero cost sets no cap.
        // For example, 7 health at cost 2, 10 XP at cost 3 and a boost cost of 0 give min(3, 3) =
        // 3. If all costs are zero the result is int.MaxValue.
        int count = pricing.PotionsHealth > 0 ? ((int)HealthPotions / pricing.PotionsHealth) : int.MaxValue;
        count = Mathf.Min(count, (pricing.PotionsXP > 0 ? ((int)MonsterXpPotions / pricing.PotionsXP) : int.MaxValue));
        count = Mathf.Min(count, (pricing.PotionsBoost > 0 ? ((int)MonsterStatPotions / pricing.PotionsBoost) : int.MaxValue));
        return count;
    }
}
