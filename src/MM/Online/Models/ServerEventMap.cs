/*
 * Holds the client copy of an event map: a list of nodes, each built from one byte of the base64
 * "nodes" string, plus an unlock flag per node taken from a 64-bit "progression" mask. Update
 * rebuilds the whole map from a message, while UpdateNode patches one node's byte; both then
 * report to the shared PlayerState's EventMap.
 */
using System;
using UnityEngine;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
    public class ServerEventMap
    {
        public class Node
        {
            public bool Unlocked;
            /// <summary>
            /// Packed node byte, read through the bit masks below and replaced whole by Update;
            /// Unlocked is kept apart from it.
            /// </summary>
            byte m_state;

            public Node(byte state)
            {
                m_state = state;
                Unlocked = false;
            }
            /// <summary>
            /// Only the low two bits are read, so the value is 0 to 3; for example a byte of 0x1A
            /// gives 2 stars and also sets Started and Finished.
            /// </summary>
            public int Stars { get { return(m_state & 0x03); } }
            public bool Started { get { return (m_state & 0x08) > 0; } }
            public bool Finished { get { return (m_state & 0x10) > 0; } }

            public void Update(byte state)
            {
                m_state = state;
            }
        }

        PlayerState m_state;

        public int EventID;
        public System.Collections.Generic.List<Node> Nodes = new System.Collections.Generic.List<Node>();

        public ServerEventMap(PlayerState state)
        {
            m_state = state;
        }
        
        public void Update(System.Collections.Generic.IDictionary<string, object> mapData)
        {
            int eventId;
            if (mapData.TryGetTypedValue("event_id", out eventId))
                EventID = eventId;

            string nodes;
            if (mapData.TryGetTypedValue("nodes", out nodes))
            {
                Nodes.Clear();
                var buffer = Convert.FromBase64String(nodes);
                for (int i=0; i<buffer.Length; ++i)
                    Nodes.Add(new Node(buffer[i]));
            }
            long progression;
            // Applied after the node list is rebuilt, so the unlock flags land on the new nodes,
            // which all start locked.
            if (mapData.TryGetTypedValue("progression", out progression))
                UpdateProgression(progression);

            m_state.EventMap.OnServerMapUpdated( this );
        }
        public void UpdateProgression(long progression)
        {
            // Bit i of the mask unlocks node i, and a long has only 64 bits; for example
            // progression 5 (binary 101) unlocks nodes 0 and 2 and locks the rest.
            var numNodes = Mathf.Min(Nodes.Count, 64);
            for (int i=0; i<numNodes; ++i)
                Nodes[i].Unlocked = ((progression & (1L << i)) != 0);
        }
        public Node UpdateNode(System.Collections.Generic.IDictionary<string, object> nodeData)
        {
            int index;
            if (nodeData.TryGetTypedValue("i", out index))
            {
                // The incoming index is one-based, so an "i" of 1 addresses Nodes[0]; an index
                // past the end of the list returns null with no callback.
                --index;

                byte state;
                if (index<Nodes.Count && nodeData.TryGetTypedValue("n", out state))
                {
                    var node = Nodes[index];
                    node.Update(state);
                    m_state.EventMap.OnServerMapNodeUpdated( index, node );
                    return node;
                }
            }
            return null;
        }
    }
}
