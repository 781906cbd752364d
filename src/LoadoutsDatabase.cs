/*
 * Unity asset that holds a list of debug loadouts and is loaded from Resources by name.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadoutsDatabase : ScriptableObject
{
    private const string PATH = "Assets/Data/Board/loadouts/";

    private static LoadoutsDatabase s_instance = null;

    public List<DebugLoadout> All = new List<DebugLoadout>();

    public static LoadoutsDatabase Instance
    {
        get
        {
            // While s_instance is null, every read calls Resources.Load again.
            if (s_instance == null)
            {
                return Resources.Load<LoadoutsDatabase>("LoadoutsDatabase");
            }
            return s_instance;
        }
    }

    public void Reload()
    {
    }
}
