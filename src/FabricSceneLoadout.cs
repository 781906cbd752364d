/*
 * Hands this scene's audio hierarchy list to the setup singleton on Start and asks it to clean up
 * the loadout when destroyed. The null check there skips cleanup when the singleton returns null.
 */
using UnityEngine;
using System.Collections.Generic;
using MelriLor.Core;

public class FabricSceneLoadout : MonoBehaviour
{
    public List<FabricHierarchySetup> AudioHierarchies = new List<FabricHierarchySetup>();

    FabricSetupManager m_fabricSetupManager
    {
        get
        {
            return Singleton<FabricSetupManager>.Instance;
        }
    }

    void Start()
    {
        this.m_fabricSetupManager.LoadNewScene(this);
    }

    void OnDestroy()
    {
        if (this.m_fabricSetupManager != null)
        {
            this.m_fabricSetupManager.CleanupLoadout(this);
        }
    }
}
