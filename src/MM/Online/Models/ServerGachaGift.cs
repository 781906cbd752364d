using System;
using System.Collections.Generic;
using MelriLor.FenbeLio;

// The gacha results from the server match the data structures that the server
// uses, which look nothing like what the client expects.
//
// Currently the client supports a maximum of one ServerMonster and ServerArtefact
// per gift - we address this by looking in the server Gacha structures and pulling
// out the first of each type.
namespace MM.Online.Models
{
    public class ServerGachaGift
    {
        List<ServerReward> m_rewards = new List<ServerReward>();

        public ServerMonster Monster { get; private set; }               // Can be null
        public ServerArtefact Artefact { get; private set; }             // Can be null
        public DateTime NextFreePlay { get; private set; }
        public System.Collections.Generic.List<ServerReward> Rewards
        {
            get { return m_rewards; }
            private set { m_rewards = value; }
        }

        // Create from raw data, correctly processes monsters/artefacts
        public static ServerGachaGift Create(System.Collections.Generic.IDictionary<string, object> data)
        {
            ServerGachaGift instance = new ServerGachaGift();

            long gachaUseEpoch = 0;
            if (data.TryGetTypedValue("free_play", out gachaUseEpoch))
                instance.NextFreePlay = Helpers.EpochTimeToUTCTime(gachaUseEpoch);

            // rewards
            System.Collections.Generic.List<object> rewards;
            if (data.TryGetTypedValue("rewards", out rewards))
            {
                for (int i = 0; i < rewards.Count; i++)
                {
                    var dataTree = rewards[i];
                    // Null entries are skipped, so Rewards can be shorter than the server list.
                    if (dataTree != null)
                        instance.Rewards.Add(ServerReward.CreateFromDataTree(dataTree));
                }
            }

            // monsters
            System.Collections.Generic.List<object> monsters;
            if (data.TryGetTypedValue("monsters", out monsters) && monsters.Count > 0)
            {
                // Only the first monster is kept; an entry that is not a dictionary leaves Monster
                // null and later entries are not tried.
                var monster = monsters[0] as Dictionary<string, object>;
                if (monster != null)
                    instance.Monster = ServerMonster.CreateFromDataTree(monster);
            }

            // artefacts
            System.Collections.Generic.List<object> artefacts;
            if (data.TryGetTypedValue("artefacts", out artefacts) && artefacts.Count > 0)
            {
                // Same rule as monsters: first entry only, and Artefact stays null when it is not
                // a dictionary.
                var artefact = artefacts[0] as Dictionary<string, object>;
                if (artefact != null)
                    instance.Artefact = ServerArtefact.CreateFromDataTree(artefact);
            }

            return instance;
        }
    }
}

namespace MM.Online.Models
{
    public class ServerGachaArtefact
    {
        public string ArtefactIdentifier;
        public long Count;
    }
}

public class ServerGachaMonster
{
    public string MonsterIdentifier;
    public long Count;
}
