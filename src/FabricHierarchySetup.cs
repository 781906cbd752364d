/*
 * Serializable wrapper holding one GameObject hierarchy for a scene loadout list.
 */
using UnityEngine;

[System.Serializable]
public class FabricHierarchySetup
{
    public GameObject Hierarchy;
}
