using Fabric;
using MelriLor.Core;
using System;
using UnityEngine;
using MelriLor.Core;
using MM;


/// <summary>
/// Keeps one instance of each audio hierarchy from a scene loadout as a child of this object, so
/// hierarchies can be added and later removed by name.
/// </summary>
public class FabricSetupManager : Singleton<FabricSetupManager>
{
    private FabricManager m_fabric;
    private EventManager m_events;

    private void OnEnable()
    {
        m_fabric = (FabricManager)FabricManager.Instance;
        m_events = (EventManager)EventManager.Instance;
    }

    private void OnDisable()
    {
        m_fabric = null;
        m_events = null;
    }

    /// <summary>
    /// Despite the name this splits on newline, so each line of an event TextAsset becomes one
    /// event name.
    /// </summary>
    public string[] SplitLineBySpace(string line)
    {
        return line.Split('\n');
    }

    public void LoadNewScene(FabricSceneLoadout loadout)
    {
        Log.DebugRed("Fabric: LoadNewSceneLoadout");

        // Add all hierarchies into the scene
        for (int i = 0; i < loadout.AudioHierarchies.Count; i++)
        {
            // A hierarchy whose name is already a direct child is skipped, so loading the same
            // loadout twice adds no second copy.
            AddAudioHierarchy(loadout.AudioHierarchies[i].Hierarchy);
        }
    }

    public void CleanupLoadout(FabricSceneLoadout loadout)
    {
        Log.DebugRed("Fabric: CleanupLoadout");

        // Remove all hierarchies attached to the scene
        foreach (FabricHierarchySetup hierarchy in loadout.AudioHierarchies)
        {
            RemoveAudioHierarchy(hierarchy.Hierarchy);
        }
    }

    private void RemoveEventTriggers(TextAsset events)
    {
        if (m_events)
        {
            m_events.RemoveEventNames(SplitLineBySpace(events.text));
        }
    }

    private void AddEventTriggers(TextAsset events)
    {
        if (m_events)
        {
            m_events.AddEventNames(SplitLineBySpace(events.text));
        }
    }

    private void RemoveAudioHierarchy(GameObject hierarchy)
    {
        // Instantiate names the copy after its source with "(Clone)" appended, so removal has to
        // look for that suffixed name.
        string s = hierarchy.name + "(Clone)";

        Transform child = this.transform.FindChild(s);
        if (child != null)
        {
            // Detached first, as Destroy waits for the frame's end, so an add in the same frame
            // no longer finds the copy.
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }

    private void AddAudioHierarchy(GameObject hierarchy)
    {
        // Instances carry the "(Clone)" suffix, so the check looks for that suffixed name.
        if (this.transform.FindChild(hierarchy.name + "(Clone)") != null)
        {
            return;
        }

        var instance = Instantiate(hierarchy);

        instance.transform.SetParent(this.transform);
    }
}
