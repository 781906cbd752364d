/*
 * Assembles the server-side player. The constructor creates each sub-model, among which the wallet
 * and black market register their own dispatcher handlers, then registers handlers for master,
 * monster and artefact messages. Monsters is the only collection kept here: a "monsters"
 * dictionary message replaces it wholesale, and the object handler merges a plain list into it
 * entry by entry. Artefacts are not stored; each message is parsed and handed straight to the
 * player state.
 */
namespace MM.Online
{
    using System.Collections.Generic;
    using MelriLor.Core;
    using MelriLor.FenbeLio;
    using MM.Online.Models;

    /// <summary>
    /// The game server's copy of the player: each part takes its own message from the dispatcher and passes it on
    /// to the player state.
    /// </summary>
    public class ServerPlayer
    {
        private PlayerState m_state;

        public ServerPlayer(PlayerState state)
        {
            this.m_state = state;
            // The list exists before the handlers that write to it are registered.
            this.Monsters = new List<ServerMonster>();
            this.Inventory = new ServerInventory(state);
            this.Wallet = new ServerWallet(state);
            this.BlackMarket = new ServerBlackMarket();
            this.Map = new ServerPlayerMap(state);
            this.EventMap = new ServerEventMap(state);
            this.FriendHelper = new ServerFriendHelper(state);

            Singleton<MessageDispatcher>.Instance.AddMessageHandler("master", this.OnMasterReceived);
            // "monsters" has two handlers. The dictionary handler replaces the list, and the
            // object handler treats its payload as a list to merge.
            Singleton<MessageDispatcher>.Instance.AddMessageHandler("monsters", this.OnMonstersReceived);
            Singleton<MessageDispatcher>.Instance.AddMessageObjectHandler("monsters", this.OnMonstersWon);
            Singleton<MessageDispatcher>.Instance.AddMessageObjectHandler("artefacts", this.OnArtefactsReceived);
            // These lambdas capture the constructor's state argument, which is the same object as
            // m_state.
            Singleton<MessageDispatcher>.Instance.AddMessageHandler("artefact", data => state.Artefacts.OnServerArtefactEquipped(ServerArtefact.CreateFromDataTree(data)));
            Singleton<MessageDispatcher>.Instance.AddMessageHandler("artefact_sold", data => state.Artefacts.OnServerArtefactSold(ServerArtefact.CreateFromDataTree(data)));
        }

        public long MasterLevel { get; private set; }
        public long MasterExp { get; private set; }
        public List<ServerMonster> Monsters { get; private set; }
        public ServerInventory Inventory { get; private set; }
        public ServerWallet Wallet { get; private set; }
        public ServerBlackMarket BlackMarket { get; private set; }
        public ServerPlayerMap Map { get; private set; }
        public ServerEventMap EventMap { get; private set; }
        public ServerFriendHelper FriendHelper { get; private set; }

        /// <summary>
        /// Clears only master progress and the monster list. The sub-models keep their data, and
        /// the handlers stay registered.
        /// </summary>
        public void Reset()
        {
            this.MasterLevel = 0;
            this.MasterExp = 0;
            this.Monsters.Clear();
        }

        private void OnMasterReceived(IDictionary<string, object> data)
        {
            long level, exp;
            // Both "level" and "exp" must be present. Otherwise nothing changes and no
            // notification is sent.
            if (data.TryGetTypedValue("level", out level) && data.TryGetTypedValue("exp", out exp))
            {
                this.MasterLevel = level;
                this.MasterExp = exp;
                this.m_state.Levelling.OnServerPlayerLevelling(this);
            }
        }

        /// <summary>
        /// The message holds the whole collection, so the list is replaced.
        /// </summary>
        private void OnMonstersReceived(IDictionary<string, object> data)
        {
            IList<object> monsters;
            if (data.TryGetTypedValue("list", out monsters))
            {
                this.Monsters.Clear();
                foreach (object item in monsters)
                {
                    // Items that are not dictionaries reach CreateFromDataTree as null, and any
                    // null result is skipped.
                    ServerMonster monster = ServerMonster.CreateFromDataTree(item as IDictionary<string, object>);
                    if (monster != null)
                    {
                        this.Monsters.Add(monster);
                    }
                }

                // Notified only when "list" was present, with the live list rather than a copy.
                this.m_state.Monsters.OnServerMonsters(this.Monsters);
            }
        }

        /// <summary>
        /// The monsters a reply lists (drawn, bought, granted) are added to or updated in the player's.
        /// </summary>
        private void OnMonstersWon(object data)
        {
            IList<object> list = data as IList<object>;
            if (list != null)
            {
                foreach (object item in list)
                {
                    ServerMonster monster = ServerMonster.CreateFromDataTree(item as IDictionary<string, object>);
                    if (monster != null)
                    {
                        // Removing by Id before adding keeps one entry per Id, and an updated
                        // monster moves to the end of the list. Each monster is announced
                        // separately.
                        this.Monsters.RemoveAll(m => m.Id == monster.Id);
                        this.Monsters.Add(monster);
                        this.m_state.Monsters.OnServerMonsterSummoned(monster);
                    }
                }
            }
        }

        /// <summary>
        /// The artefacts a reply brings (the owned list, or the ones just won), added to or updated in the player's.
        /// </summary>
        private void OnArtefactsReceived(object data)
        {
            IList<object> list = data as IList<object>;
            if (list != null)
            {
                // Built fresh for each message and handed on in one call, since ServerPlayer keeps
                // no artefact list of its own.
                List<ServerArtefact> artefacts = new List<ServerArtefact>();
                foreach (object item in list)
                {
                    ServerArtefact artefact = ServerArtefact.CreateFromDataTree(item as IDictionary<string, object>);
                    if (artefact != null)
                    {
                        artefacts.Add(artefact);
                    }
                }

                this.m_state.Artefacts.OnServerArtefacts(artefacts);
            }
        }
    }
}
