/*
 * Client-side alliance data models. Alliance holds one alliance's settings and level state,
 * AllianceMember holds one member with a role whose permissions form a bit mask, and AllianceVault
 * holds the alliance currency and per-faction key counts. Each type can be built from a parsed
 * key/value tree by CreateFromDataTree, which returns null when a required value cannot be read.
 * Alliance can also be refreshed from a server model with SyncFrom. AllianceMember identity is its
 * UserId, so equality and hashing ignore every other field.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MelriLor.FenbeLio;
using MM.Online;

namespace MM.Online {

    public class Alliance {

        public long Id { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Language { get; private set; }
        public string Region { get; private set; }
        public long MemberCap { get; private set; }
        public bool InviteOn { get; private set; }
        public long League { get; private set; }        // Deprecated - Team Battles
        public long Lvl { get; private set; }           // Deprecated - Team Battles
        public FactionType FactionType { get;private set; }
        /// <summary>
        /// Narrows Lvl to int; values beyond int range would wrap.
        /// </summary>
        public int Level { get { return (int)Lvl; } }
        public int Exp { get; private set; }
        public long MaxLevel { get; private set; }
        /// <summary>
        /// A MaxLevel of 0 or below means no cap, so the result is false. With MaxLevel 10, Lvl 10
        /// gives true.
        /// </summary>
        public bool AtMaxLevel { get { return MaxLevel > 0 && Lvl >= MaxLevel; } }
        public long MemberCount { get; private set; }
        public int MemberJoinLevelCap { get; private set; }
        public MM.Online.Models.AllianceLevelUnlocks LevelUnlocks { get; private set; }
        /// <summary>
        /// With Id 42 this gives "alliance_42", and the hidden channel gives "alliance_42_hidden".
        /// </summary>
        public string ChannelName { get { return "alliance_" + Id; } }
        public string ChannelHidden { get { return "alliance_" + Id + "_hidden"; } }

        /// <summary>
        /// Overwrites every property, including level, faction, member data and unlocks, from the
        /// server model. Exp is narrowed to int.
        /// </summary>
        public void SyncFrom(MM.Online.Models.ServerAlliance serverAlliance)
        {
            Id = serverAlliance.Id;
            Name = serverAlliance.Name;
            Description = serverAlliance.Description;
            Language = serverAlliance.Language;
            Region = serverAlliance.Region;
            MemberCap = serverAlliance.MemberCap;
            InviteOn = serverAlliance.InviteOn;
            League = serverAlliance.League;
            Lvl = serverAlliance.Level;
            Exp = (int)serverAlliance.Exp;
            MaxLevel = serverAlliance.MaxLevel;
            FactionType = serverAlliance.FactionType;
            MemberCount = serverAlliance.MemberCount;
            MemberJoinLevelCap = serverAlliance.MemberJoinLevelCap;
            LevelUnlocks = serverAlliance.AllianceLevelUnlocks;
        }

        public void UpdateMemberCount(int memberCount)
        {
            MemberCount = memberCount;
        }

	/// <summary>
	/// All seven keys must be present and readable, or null is returned. Only the basic settings
	/// are filled; level, faction, experience and member counts keep their defaults.
	/// </summary>
	public static Alliance CreateFromDataTree(IDictionary<string, object> dataTree ) 
	{
            long allianceId;
            string name, description, language, region;
            long cap;
            bool inviteOn;

            if (dataTree.TryGetTypedValue("id", out allianceId) &&
                dataTree.TryGetTypedValue("n", out name) &&
                dataTree.TryGetTypedValue("d", out description) &&
                dataTree.TryGetTypedValue("l", out language) &&
                dataTree.TryGetTypedValue("r", out region) &&
                dataTree.TryGetTypedValue("c", out cap) &&
                dataTree.TryGetTypedValue("i", out inviteOn))
            {
                Alliance alliance = new Alliance();
                alliance.Id = allianceId;
                alliance.Name = name;
                alliance.Description = description;
                alliance.Language = language;
                alliance.Region = region;
                alliance.MemberCap = cap;
                alliance.InviteOn = inviteOn;
                return alliance;
            }
            return null;
        }
    }

    public class AllianceMember {

        public Role MemberRole;
        public DefenceTeam Lineup;
        public ServerMonster Henchman;

        public long UserId;
        public string Alias;
        public long MasterLevel;
        public bool VIP;

        public enum RoleType {
            Member,
            Officer,
            Elder,
            SecondInCommand,
            Leader
        }

        public class Role {

            static readonly string[] s_permissions = { "edit_alliance", "start_raid", "kick_member", "promote_member" };

            public string Name;
            public long Permission;

            /// <summary>
            /// Each permission is one bit of the mask, in the order of s_permissions.
            /// </summary>
            public bool HasPermission(string permission) {
                // An unknown name gives index -1 and returns false. For example, Permission 5
                // (binary 101) grants edit_alliance and kick_member.
                int bit = System.Array.IndexOf(s_permissions, permission);
                return bit >= 0 && (Permission & (1L << bit)) != 0;
            }

            public RoleType GetRoleType() {
                RoleType roleType;
                // Parsing ignores case, and Enum.TryParse also accepts numeric text, so "4" maps
                // to Leader. A null or unmatched name falls back to Member.
                return System.Enum.TryParse(Name, true, out roleType) ? roleType : RoleType.Member;
            }
        }

        public RoleType GetRoleType() {
            return MemberRole.GetRoleType();
        }

        /// <summary>
        /// A null Lineup or Henchman on the incoming member keeps the current one. UserId is not
        /// copied, so identity is unchanged.
        /// </summary>
        public void SyncFrom(AllianceMember member) {
            MemberRole = member.MemberRole;
            Lineup = member.Lineup ?? Lineup;
            Henchman = member.Henchman ?? Henchman;
            Alias = member.Alias;
            MasterLevel = member.MasterLevel;
            VIP = member.VIP;
        }

        public override bool Equals(object obj) {
            AllianceMember other = obj as AllianceMember;
            return other != null && other.UserId == UserId;
        }

        public override int GetHashCode() {
            return UserId.GetHashCode();
        }

        /// <summary>
        /// name, permission_mask and user_id are required. alias, master_level, vip and henchman
        /// are optional, and Lineup is not set here.
        /// </summary>
        public static AllianceMember CreateFromDataTree(IDictionary<string, object> dataTree) {

            string membername;
            string alias = string.Empty;
            long permissionMask;
            long userId;

            if (!dataTree.TryGetTypedValue("name", out membername)
                || !dataTree.TryGetTypedValue("permission_mask", out permissionMask)
                || !dataTree.TryGetTypedValue("user_id", out userId)) {
                return null;
            }

            dataTree.TryGetTypedValue("alias", out alias);

            AllianceMember member = new AllianceMember();
            member.UserId = userId;
            member.Alias = alias;
            dataTree.TryGetTypedValue("master_level", out member.MasterLevel);
            dataTree.TryGetTypedValue("vip", out member.VIP);
            IDictionary<string, object> henchman;
            if (dataTree.TryGetTypedValue("henchman", out henchman))
                member.Henchman = ServerMonster.CreateFromDataTree(henchman);
            // The role's name comes from the "name" key and its bits come from permission_mask.
            member.MemberRole = new Role() {
                Name = membername,
                Permission = permissionMask
            };            
            return member;
        }

        public class DefenceTeam {

            public List<ServerMonster> Monsters = new List<ServerMonster>();

            /// <summary>
            /// Keeps list order. Entries for which ServerMonster.CreateFromDataTree returns null
            /// are dropped, so the team can be shorter than the input.
            /// </summary>
            public static DefenceTeam CreateFromDataTree(List<object> dataList) {
                List<ServerMonster> userLineup = new List<ServerMonster>();

                foreach(var data in dataList) {

                    IDictionary<string, object> monsterData = data as Dictionary<string, object>;
                    ServerMonster monster = ServerMonster.CreateFromDataTree(monsterData);

                    if(monster != null) {
                        userLineup.Add(monster);
                    }
                }

                DefenceTeam lineup = new DefenceTeam();
                lineup.Monsters = userLineup;

                return lineup;
            }
        }
    }

    public class AllianceVault {

        public long AllianceCurrency;
        public long FactionKeysRed;
        public long FactionKeysBlue;
        public long FactionKeysGreen;
        public long FactionKeysLight;
        public long FactionKeysDark;

        /// <summary>
        /// All six keys are required. If any is missing, no partial vault is returned.
        /// </summary>
        public static AllianceVault CreateFromDataTree(IDictionary<string, object> dataTree) {

            long alliancecurrency;
            long factionKeysRed, factionKeysBlue, factionKeysGreen, factionkeysLight, factionKeysDark;

            if (dataTree.TryGetTypedValue("a", out alliancecurrency)
                && dataTree.TryGetTypedValue("fr", out factionKeysRed)
                && dataTree.TryGetTypedValue("fb", out factionKeysBlue)
                && dataTree.TryGetTypedValue("fg", out factionKeysGreen)
                && dataTree.TryGetTypedValue("fl", out factionkeysLight)
                && dataTree.TryGetTypedValue("fd", out factionKeysDark)) {

                AllianceVault vault = new AllianceVault();
                vault.AllianceCurrency = alliancecurrency;
                vault.FactionKeysRed = factionKeysRed;
                vault.FactionKeysBlue = factionKeysBlue;
                vault.FactionKeysGreen = factionKeysGreen;
                vault.FactionKeysLight = factionkeysLight;
                vault.FactionKeysDark = factionKeysDark;
                return vault;
            }

            return null;
        }
    }

}
