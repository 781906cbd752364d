using System;
using MelriLor.Core;

using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Instantiates the retained prefab under m_parent and destroys the instance on release; the prefab
/// itself is never modified.
/// </summary>
public class GameObjectResourceLoader : ResourceLoader<GameObject>
{

    public GameObject ResourceInstance
    {
        get { return m_child; }
    }

    protected bool m_initiallyEnabled = true;

    [SerializeField]
    protected GameObject m_parent;
    protected GameObject m_child;

    /// <summary>
    /// If true then the instance assigned when loading this ResourceObject sill keep the name of the prefab when this script
    /// instantiates it.  Useful for dynamic bundle loading of UI prefabs at load time.
    /// </summary>
    public bool KeepPrefabName;

    public bool InitiallyEnabled
    {
        get
        {
            return m_initiallyEnabled;
        }
        set
        {
            m_initiallyEnabled = value;
        }
    }

    /// <summary>
    /// Raised when the script has loaded and added the requested resource.  Can be used to configure any
    /// children of the script's parent before processing.
    /// </summary>
    public event Action<GameObject> OnRetained = a => { };

    /// <summary>
    /// m_parent must be assigned, because the instance is parented to it with no null check.
    /// </summary>
    protected override void Retained(GameObject prefab){
        
        //If the Prefab is valid clone it.
        if (prefab != null){
            m_child = GameObject.Instantiate(prefab);
            // worldPositionStays false keeps the prefab's local transform relative to the parent.
            m_child.transform.SetParent(m_parent.transform, false);
            m_child.SetActive(m_initiallyEnabled);
            if (KeepPrefabName)
            {
                m_child.name = prefab.name;
            }
            // Listeners run after the activation state and name are set, so they see the final
            // instance.
            OnRetained(m_child);
        }
        else
        {
            // No instance is made and OnRetained is not raised, so a load queue waiting on this
            // loader never completes.
            Log.Warning("Attempting to instantiate a null prefab!");
        }
    }

    protected void CallOnRetained()
    {
        OnRetained(m_child);
    }

    /// <summary>
    /// Destroying a null m_child is harmless; after the destroy, m_child still holds a destroyed
    /// reference.
    /// </summary>
    protected override void Released()
    {
        GameObject.Destroy(m_child);
    }
}
