/*
 * Mirrors the campaign map from server data and forwards each change to the player state's Map.
 * Update applies a full message: city and difficulties, a base64 string with one state byte per
 * node, a 64-bit unlock mask, per-node cleanup countdowns and per-city progress. UpdateNode then
 * patches single nodes. Nodes must have been filled by an Update before UpdateNode can find
 * anything.
 */
using System;
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
    /// <summary>
    /// The campaign map from the "map" message: current city and difficulty, the city's node states
    /// and the progress kept for every city reached.
    /// </summary>
    public class ServerPlayerMap
    {
        public class Node
        {
            public bool Unlocked;
            public long CleanupEpoch;
            byte m_state;

            public Node(byte state)
            {
                m_state = state;
            }
            /// <summary>
            /// Same bits as an event map node, plus cleanup started (0x20) and finished (0x40).
            /// </summary>
            public int Stars { get { return (m_state & 0x03); } }
            /// <summary>
            /// For example, a state byte of 0x1B gives Stars 3, Started and Finished true, and both
            /// cleanup flags false.
            /// </summary>
            public bool Started { get { return (m_state & 0x08) > 0; } }
            public bool Finished { get { return (m_state & 0x10) > 0; } }
            public bool CleanupStarted { get { return (m_state & 0x20) > 0; } }
            public bool CleanupFinished { get { return (m_state & 0x40) > 0; } }

            public void Update(byte state)
            {
                m_state = state;
            }
        }

        PlayerState m_state;

        public int City;
        public MapDifficulty Difficulty;
        public MapDifficulty HighestDifficulty;
        public List<Node> Nodes = new List<Node>();
        public List<PlayerCityMapProgress> Cities = new List<PlayerCityMapProgress>();

        public ServerPlayerMap(PlayerState state)
        {
            m_state = state;
        }

        /// <summary>
        /// Cleanup times come as seconds left ("ct", one per node) and are fixed against the server
        /// time given.
        /// </summary>
        public void Update(IDictionary<string, object> mapData, long serverTime)
        {
            int value;
            if (mapData.TryGetTypedValue("city", out value))
                City = value;
            if (mapData.TryGetTypedValue("difficulty", out value))
                Difficulty = (MapDifficulty)value;
            if (mapData.TryGetTypedValue("highest_difficulty", out value))
                HighestDifficulty = (MapDifficulty)value;

            string nodes;
            if (mapData.TryGetTypedValue("nodes", out nodes))
            {
                // Nodes are rebuilt from scratch, so earlier Unlocked and CleanupEpoch values are
                // lost unless the same message also carries "progression" and "ct". Those two are
                // read after this for that reason.
                Nodes.Clear();
                var buffer = Convert.FromBase64String(nodes);
                for (int i = 0; i < buffer.Length; ++i)
                    Nodes.Add(new Node(buffer[i]));
            }

            long progression;
            if (mapData.TryGetTypedValue("progression", out progression))
            {
                // Bit i of the mask sets Unlocked on node i, and only the first 64 nodes fit in a
                // long. For example, progression 5 (binary 101) unlocks nodes 0 and 2 and locks
                // nodes 1 and 3 to 63.
                var numNodes = Math.Min(Nodes.Count, 64);
                for (int i = 0; i < numNodes; ++i)
                    Nodes[i].Unlocked = ((progression & (1L << i)) != 0);
            }

            IList<object> cleanups;
            if (mapData.TryGetTypedValue("ct", out cleanups))
            {
                var count = Math.Min(Nodes.Count, cleanups.Count);
                for (int i = 0; i < count; ++i)
                {
                    // Entries that are not boxed longs count as 0. A positive countdown becomes an
                    // absolute value: serverTime 1000 with 300 left gives CleanupEpoch 1300. A
                    // value of 0 or less sets it to 0.
                    long left = cleanups[i] is long ? (long)cleanups[i] : 0;
                    Nodes[i].CleanupEpoch = left > 0 ? serverTime + left : 0;
                }
            }

            IList<object> cities;
            if (mapData.TryGetTypedValue("cities", out cities))
            {
                Cities.Clear();
                foreach (var c in cities)
                {
                    var cityData = c as IDictionary<string, object>;
                    int city, difficulty;
                    // Cities lacking "c" or "d" are skipped, and the other fields are optional.
                    if (cityData != null && cityData.TryGetTypedValue("c", out city) && cityData.TryGetTypedValue("d", out difficulty))
                    {
                        var progress = new PlayerCityMapProgress { City = city, Difficulty = (MapDifficulty)difficulty };
                        cityData.TryGetTypedValue("id", out progress.Identifier);
                        cityData.TryGetTypedValue("s", out progress.Stars);
                        cityData.TryGetTypedValue("done", out progress.Completed);
                        cityData.TryGetTypedValue("last", out progress.LastNodePlayed);
                        Cities.Add(progress);
                    }
                }
            }

            // Runs even when the message changed nothing.
            m_state.Map.OnServerMapUpdated(this);
        }

        /// <summary>
        /// "i" is the node's 1-based place in the current city; returns null when it or the state
        /// "n" is missing or out of range.
        /// </summary>
        public Node UpdateNode(IDictionary<string, object> nodeData, DateTime serverTime)
        {
            int index;
            byte state;
            // The pre-decrement turns the 1-based "i" into a list index before the range check.
            // For example, i = 1 reaches Nodes[0], while i = 0 becomes -1 and fails.
            if (nodeData.TryGetTypedValue("i", out index) && --index >= 0 && index < Nodes.Count && nodeData.TryGetTypedValue("n", out state))
            {
                var node = Nodes[index];
                node.Update(state);

                long left;
                if (nodeData.TryGetTypedValue("ct", out left))
                    node.CleanupEpoch = left > 0 ? (long)(serverTime - Helpers.EpochTimeStamp).TotalSeconds + left : 0;

                m_state.Map.OnServerMapNodeUpdated(index, node);
                return node;
            }
            return null;
        }
    }
}
