/*
 * Asset that holds a list of prefabs, reached through a lazily loaded shared instance and searched
 * by object name.
 */
using UnityEngine;
using System.Collections.Generic;
using Definitions;

namespace Definitions
{
    public class PrefabsDatabase : ScriptableObject
    {
        static PrefabsDatabase s_instance = null;
        public static PrefabsDatabase Instance
        {
            get
            {
                // Loads the asset named PrefabsDatabase from a Resources folder on first use; if
                // loading fails the field stays null and the load is tried again on the next
                // access.
                if (s_instance == null)
                {
                    var database = Resources.Load("PrefabsDatabase");
                    if (database)
                    {
                        s_instance = database as PrefabsDatabase;
                    }
                }

                return s_instance;
            }
        }

        [SerializeField]
        List<GameObject> Prefabs = new List<GameObject>();

        public GameObject GetEffect(string identifier)
        {
            // Linear search that returns the first prefab whose name equals identifier exactly, or
            // null when none does.
            for (int i = 0; i < Prefabs.Count; i++)
            {
                var cpd = Prefabs[i];
                if (cpd.name == identifier)
                {
                    return cpd;
                }
            }
            return null;
        }
    }
}
