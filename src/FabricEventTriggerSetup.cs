/*
 * Serializable pair: a text asset of triggers and a flag for removal on scene change.
 */
using UnityEngine;

[System.Serializable]
public class FabricEventTriggerSetup
{
    public TextAsset triggers;
    public bool RemoveOnSceneChange;
}
