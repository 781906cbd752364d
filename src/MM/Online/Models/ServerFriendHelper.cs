/*
 * Keeps the helper monsters offered by the server: a friend's monster with its matching friend
 * record, an alliance donor's monster, and a mercenary built from type, tier and level. The
 * constructor registers one handler per message name with the shared dispatcher, so later messages
 * reach this object without further calls. Friend and alliance messages either fill a monster and
 * reset the wait epoch to 0, or carry a "t" epoch that clears the monster. The friend and alliance
 * handlers end by notifying the state's Helper; the mercenary handler notifies it only when a
 * monster is built.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

namespace MM.Online.Models
{
    // Provides access to social monster data
    public class ServerFriendHelper
    {
        PlayerState m_state;

        public ServerMonster SocialMonster { get; private set; }                  // single instance of a social monster
        public ServerMonster MercenaryMonster { get; private set; }               // single instance of a random mercenary monster
        public ServerMonster AllianceMonster { get; private set; }                // single instance of an alliance monster

        public User FenbeLioFriend { get; private set; }                            // PC3 user that associated with social monster
        /// <summary>
        /// Holds 0 while no alliance monster is held.
        /// </summary>
        public long AllianceMonsterUserId { get; private set; }                   // Server User Id of the donor for the alliance monster

        /// <summary>
        /// Zero while a social monster is available; otherwise the epoch carried by the "t" key.
        /// </summary>
        public long NextAvailableEpoch { get; private set; }
        public long NextAvailableAllianceEpoch { get; private set; }

        public ServerFriendHelper(PlayerState state)
        {
            m_state = state;

            Singleton<MessageDispatcher>.Instance.AddMessageHandler("friend_helper", OnFriendHelperReceived);
            Singleton<MessageDispatcher>.Instance.AddMessageHandler("mercenary_helper", OnMercenaryHelperReceived);
            Singleton<MessageDispatcher>.Instance.AddMessageHandler("alliance_helper", OnAllianceHelperReceived);
        }

        // Callbacks ------------------------------------------------------------------------------
        public void OnFriendHelperReceived(System.Collections.Generic.IDictionary<string, object> data)
        {
            System.Collections.Generic.Dictionary<string, object> monsterData;
            long friendId;
            // Both keys are required; with only one of them, the current monster and friend are
            // left as they were.
            if (data.TryGetTypedValue("m", out monsterData) && data.TryGetTypedValue("fid", out friendId))
            {
                ServerMonster monster = ServerMonster.CreateFromDataTree(monsterData);
                SocialMonster = monster;
                FenbeLioFriend = GetFenbeLioFriend(friendId);
                NextAvailableEpoch = 0;
            }

            long nextEpoch;
            // Checked after the monster branch, so a message holding both a monster and "t" ends
            // with no monster and a wait epoch.
            if (data.TryGetTypedValue("t", out nextEpoch))
            {
                SocialMonster = null;
                FenbeLioFriend = null;
                NextAvailableEpoch = nextEpoch;
            }

            // Runs for every friend message, even one that changed nothing.
            m_state.Helper.OnServerFriendHelper( this );
        }
        public void OnAllianceHelperReceived(System.Collections.Generic.IDictionary<string, object> data)
        {
            System.Collections.Generic.Dictionary<string, object> monsterData;
            long friendId;
            if (data.TryGetTypedValue("m", out monsterData) && data.TryGetTypedValue("fid", out friendId))
            {
                ServerMonster monster = ServerMonster.CreateFromDataTree(monsterData);
                AllianceMonster = monster;
                AllianceMonsterUserId = friendId;
                NextAvailableAllianceEpoch = 0;
            }

            long nextEpoch;
            // Same override as the friend case: a "t" key clears the alliance monster and sets the
            // donor id back to 0.
            if (data.TryGetTypedValue("t", out nextEpoch))
            {
                AllianceMonster = null;
                AllianceMonsterUserId = 0;
                NextAvailableAllianceEpoch = nextEpoch;
            }

            m_state.Helper.OnServerAllianceHelper( this );
        }
        public void OnMercenaryHelperReceived(System.Collections.Generic.IDictionary<string, object> data)
        {
            string type;
            long tier, level;
            // Here "t" is the tier, not an epoch; all three keys must be present or no monster is
            // built and no callback fires.
            if (data.TryGetTypedValue("m", out type)
                && data.TryGetTypedValue("t", out tier)
                && data.TryGetTypedValue("l", out level))
            {
                // Built with Id 0 and handed straight to the Helper callback rather than kept in a
                // property here.
                ServerMonster monster = new ServerMonster() { Id = 0, Type = type, Tier = tier, Level = level };
                m_state.Helper.OnServerMercenaryHelper( monster );
            }
        }

        // Utils ----------------------------------------------------------------------------------
        User GetFenbeLioFriend(long fenbelioId)
        {
            // Linear scan of the current user's friend list by id; returns null when no friend
            // matches, so FenbeLioFriend can be null while SocialMonster is set.
            var users = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<UserService>();
            for (int i=0; i<users.CurrentUserFriends.Count; ++i)
                if (users.CurrentUserFriends[i].FenbeLioID == fenbelioId)
                    return users.CurrentUserFriends[i];
            return null;
        }
    }
}
