/*
 * Instantiates the retained prefab under the parent just as the base loader does, but first moves
 * the instance and every descendant onto one serialized layer, and only then raises OnRetained.
 */
using MelriLor.Core;
using UnityEngine;

public class LayerSwapGameObjectResourceLoader : GameObjectResourceLoader
{
    [SerializeField]
    private int m_layer;

    /// <summary>
    /// Works depth-first, setting the children before the node itself, so each transform in the
    /// hierarchy is visited exactly once.
    /// </summary>
    private void SetLayer(Transform target)
    {
        var count = target.transform.childCount;
        for(int i = 0; i < count; ++i)
        {
            SetLayer(target.transform.GetChild(i));
        }

        target.gameObject.layer = m_layer;
    }

    protected override void Retained(GameObject prefab)
    {

        //If the Prefab is valid clone it.
        if (prefab != null){
            m_child = GameObject.Instantiate(prefab);
            m_child.transform.SetParent(m_parent.transform, false);
            m_child.SetActive(m_initiallyEnabled);
            if (KeepPrefabName)
            {
                m_child.name = prefab.name;
            }

        // The layer is set before CallOnRetained, so listeners already see the instance on its
        // final layer.
        SetLayer(m_child.transform);

        CallOnRetained();

        }
        else
        {
            Log.Warning("Attempting to instantiate a null prefab!");
        }
    }
}
