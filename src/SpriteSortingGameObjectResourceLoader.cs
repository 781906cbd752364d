/*
 * Game-object resource loader that instantiates the retained prefab under its parent. It then
 * moves every child SpriteRenderer onto the enclosing Canvas's sorting layer, at an order offset
 * above the canvas's own order.
 */
using UnityEngine;
using MelriLor.Core;

public class SpriteSortingGameObjectResourceLoader : GameObjectResourceLoader
{
    [SerializeField]
    private int m_baseSortOffset = 5;

    protected override void Retained(GameObject prefab)
    {
        if (prefab != null)
        {
            m_child = Instantiate(prefab);
            m_child.transform.SetParent(m_parent.transform, false);
            m_child.SetActive(m_initiallyEnabled);
            if (KeepPrefabName)
                m_child.name = prefab.name;

            // Setup Sprite Sorting
            SpriteRenderer[] childSprites = m_child.GetComponentsInChildren<SpriteRenderer>();

            // GetComponentInParent searches this object first and then its ancestors, so the
            // loader must sit under a Canvas.
            Canvas canvas = GetComponentInParent<Canvas>();
            int layerId = canvas.sortingLayerID; // get this layer id and apply to each sprite
            int orderInLayer = canvas.sortingOrder + m_baseSortOffset; // get this layer's order in layer

            for (int i = 0; i < childSprites.Length; ++i)
            {
                childSprites[i].sortingLayerID = layerId;
                // The offset is added to each sprite's own order, so the sprites keep their
                // relative stacking; for example, a canvas order of 10, an offset of 5 and a
                // sprite order of 2 give 17.
                childSprites[i].sortingOrder += orderInLayer;
            }

            CallOnRetained();
        }
        else
        {
            Log.Warning("Attempting to instantiate a null prefab!");
        }
    }
}
