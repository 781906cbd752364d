/*
 * Holds potion definitions in a serialized list, reached through the game manifest. Init replaces
 * the list, and GetDefinition finds the first entry whose Type matches.
 */
using System;
using System.Collections.Generic;
using Definitions;
using UnityEngine;

public class PotionDatabase : ScriptableObject
{
    [SerializeField] private List<PotionDefinition> m_all = new List<PotionDefinition>();
    public List<PotionDefinition> All { get { return m_all; } }

    public static PotionDatabase Instance { get { return (PotionDatabase)GameManifest.Instance.Potions; } }
    private static PotionDatabase s_instance = null;

    public void Init(List<PotionDefinition> all)
    {
        // Stores the passed list itself, not a copy.
        m_all = all;
    }

    public PotionDefinition GetDefinition(string identifier)
    {
		// Matches Type, not PotionId; null when nothing matches.
		return m_all.Find(s => s.Type == identifier);
	}
}

namespace Definitions
{
    [Serializable]
    public class PotionDefinition
    {
		public string PotionId;
        public string Type;
        public float Value;
        public string Cost;
    }
}
