/*
 * Answers badge questions for the alliance and raid UI from the shared PlayerState singleton and a
 * lazily fetched private user state service. Most checks return false when the alliance is not
 * logged in, so no badge shows while logged out. Perk "seen" flags are stored per perk ID in the
 * user state service and saved locally. The two Mark methods raise the PerkWasSeen and
 * VaultPayoutWasSeen actions, so listeners can refresh badges.
 */
using Definitions;
using MM.Online;
using MM.Online.Models;
using MelriLor.Core;
using static MelriLor.FenbeLio.CoreObjectManager;
using MelriLor.FenbeLio.Services;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public static class RaidBadges
{
    /// <summary>
    /// Looks up the service once and caches it in m_privateUserState. Later calls reuse it and only
    /// retry the lookup while it is still null.
    /// </summary>
    private static PrivateUserStateService PrivateUserState
    {
        get
        {
            if (m_privateUserState == null)
            {
                m_privateUserState = ServiceManager.GetService<PrivateUserStateService>();
            }
            return m_privateUserState;
        }
    }

    public static bool HasToJoinRaid()
    {
        bool isLoggedIn = Singleton<PlayerState>.Instance.Alliance.IsLoggedIn;
        if (!isLoggedIn)
        {
            return false;
        }
        bool inBattle = Singleton<PlayerState>.Instance.Alliance.InBattle;
        bool isPickingTeam = Singleton<PlayerState>.Instance.Alliance.RaidUserAttackContext.Phase == RaidBattlePhase.PickTeam;
        // True only while the alliance is in a battle that is in its team-picking phase.
        return inBattle && isPickingTeam;
    }

    /// <summary>
    /// Needs a logged-in alliance that is not in battle, a role with the "start_raid" permission
    /// and known initiate costs. Then it succeeds if any key color has a cost set, the lab holds at
    /// least that many keys, and the alliance is not that color's own faction.
    /// </summary>
    public static bool CanOpenRaid()
    {
        bool isLoggedIn = Singleton<PlayerState>.Instance.Alliance.IsLoggedIn;
        if (!isLoggedIn)
        {
            return false;
        }
        bool inBattle = Singleton<PlayerState>.Instance.Alliance.InBattle;
        if (inBattle)
        {
            return false;
        }
        bool hasPermission = Singleton<PlayerState>.Instance.Alliance.PlayerRole.HasPermission("start_raid");
        if (!hasPermission)
        {
            return false;
        }
        AllianceAttackCosts allianceInitiateCosts = Singleton<PlayerState>.Instance.Alliance.AllianceInitiateCosts;
        if (allianceInitiateCosts == null)
        {
            return false;
        }
        FactionType factionType = Singleton<PlayerState>.Instance.Alliance.Alliance.FactionType;
        AllianceLab lab = Singleton<PlayerState>.Instance.Alliance.Lab;
        AllianceAttackCosts costs = allianceInitiateCosts;
        bool blue;
        int? blueKeyCost = costs.BlueKeyCost;
        if (blueKeyCost != null)
        {
            // For example, a blue cost of 3 with 5 blue keys in an alliance of the Green faction
            // makes blue true. A null cost rules that color out.
            blue = (lab.FactionKeysBlue >= blueKeyCost.GetValueOrDefault() && factionType != FactionType.Blue);
        }
        else
        {
            blue = false;
        }
        int? greenKeyCost = costs.GreenKeyCost;
        bool green;
        if (greenKeyCost != null)
        {
            green = (lab.FactionKeysGreen >= greenKeyCost.GetValueOrDefault() && factionType != FactionType.Green);
        }
        else
        {
            green = false;
        }
        int? purpleKeyCost = costs.PrupleKeyCost;
        bool purple;
        if (purpleKeyCost != null)
        {
            // Purple keys come from FactionKeysDark and the Dark faction, and yellow from
            // FactionKeysLight and Light.
            purple = (lab.FactionKeysDark >= purpleKeyCost.GetValueOrDefault() && factionType != FactionType.Dark);
        }
        else
        {
            purple = false;
        }
        int? redKeyCost = costs.RedKeyCost;
        bool red;
        if (redKeyCost != null)
        {
            red = (lab.FactionKeysRed >= redKeyCost.GetValueOrDefault() && factionType != FactionType.Red);
        }
        else
        {
            red = false;
        }
        int? yellowKeyCost = costs.YellowKeyCost;
        bool yellow;
        if (yellowKeyCost != null)
        {
            yellow = (lab.FactionKeysLight >= yellowKeyCost.GetValueOrDefault() && factionType != FactionType.Light);
        }
        else
        {
            yellow = false;
        }
        return blue || green || purple || red || yellow;
    }

    /// <summary>
    /// True when no monster is marked as a raid defender, including when the list is empty. It is
    /// false when logged out, even though no defenders are checked.
    /// </summary>
    public static bool DefenseTeamEmpty()
    {
        bool isLoggedIn = Singleton<PlayerState>.Instance.Alliance.IsLoggedIn;
        if (!isLoggedIn)
        {
            return false;
        }
        using (List<MonsterDefinition>.Enumerator monsterEnumerator = Singleton<PlayerState>.Instance.Monsters.GetEnumerator())
        {
            while (monsterEnumerator.MoveNext())
            {
                MonsterDefinition monsterDefinition = monsterEnumerator.Current;
                if (monsterDefinition.IsRaidDefender)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public static bool HasVaultPayout()
    {
        bool isLoggedIn = Singleton<PlayerState>.Instance.Alliance.IsLoggedIn;
        if (!isLoggedIn)
        {
            return false;
        }
        return Singleton<PlayerState>.Instance.Inbox.HasArcPayoutMessage;
    }

    public static void MarkVaultPayoutSeen()
    {
        // Marks the inbox messages read before raising the event, so listeners that call
        // HasVaultPayout see the updated inbox.
        Singleton<PlayerState>.Instance.Inbox.ReadAllVaultPayoutMessages();
        VaultPayoutWasSeen();
    }

    /// <summary>
    /// True when the daily soft currency contribution to the alliance XP can be made again.
    /// </summary>
    public static bool HasFreeContributions()
    {
        bool isLoggedIn = Singleton<PlayerState>.Instance.Alliance.IsLoggedIn;
        if (!isLoggedIn)
        {
            return false;
        }
        AllianceLevelingState leveling = Singleton<PlayerState>.Instance.Alliance.AllianceLeveling;
        // No contribution badge shows without leveling data or once the alliance is at max level.
        if (leveling == null || Singleton<PlayerState>.Instance.Alliance.Alliance.AtMaxLevel)
        {
            return false;
        }
        // A soft currency cost must exist. A missing reset time falls back to the type's default
        // value before it is compared with the server time.
        return leveling.Costs.SoftCurrencyCost.HasValue && leveling.Costs.ResetDateTime.GetValueOrDefault() <= MM.Online.Services.TimeService.ComputedCurrentServerTime;
    }

    public static bool HasNewPerk()
    {
        bool isLoggedIn = Singleton<PlayerState>.Instance.Alliance.IsLoggedIn;
        if (!isLoggedIn)
        {
            return false;
        }
        // Only AllianceSkillID1 of each level unlocked at the current alliance level is checked.
        // The search returns on the first new perk.
        foreach (AllianceLevelDefinition allianceLevelDefinition in ((AllianceDatabase)GameManifest.Instance.AllianceDatabase).GetPerksUnlocked(Singleton<PlayerState>.Instance.Alliance.Alliance.Level))
        {
            string allianceSkillID = allianceLevelDefinition.AllianceSkillID1;
            if (PerkIsNew(allianceSkillID))
            {
                return true;
            }
        }
        return false;
    }

    public static bool PerkIsNew(string perkID)
    {
        string userStateKey = perkID;
        object userStateData = PrivateUserState.GetUserStateData(userStateKey);

        // A perk with no stored entry counts as new. Otherwise the stored value is converted to
        // bool, and true still means new.
        return userStateData == null || Convert.ToBoolean(userStateData);
    }

    public static void MarkPerkSeen(string perkID)
    {
        // Only a perk that is still new gets written, so repeat calls neither save nor raise
        // PerkWasSeen again.
        bool isNew = PerkIsNew(perkID);
        if (isNew)
        {
            string userStateKey = perkID;
            // Stores false so PerkIsNew reports the perk as seen, then saves the user state
            // locally.
            PrivateUserState.SetUserStateData(userStateKey, false);
            PrivateUserState.StoreLocalDataLocally();
            PerkWasSeen();
        }
    }

    private static PrivateUserStateService m_privateUserState;

    /// <summary>
    /// Starts as an empty delegate, so invoking it works even when no listener has subscribed.
    /// </summary>
    public static Action PerkWasSeen = delegate ()
    {
    };

    public static Action VaultPayoutWasSeen = delegate ()
    {
    };
}
