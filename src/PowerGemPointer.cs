/*
 * Shows a gem inside a pointer and lifts the pointer's renderers above other drawing. Construct
 * attaches the gem under Locator; Start records the sorting layer, sorting order and render queue
 * of every renderer under Locator and overrides them, and ResetGemRenderQueue, also run on
 * destroy, puts the recorded values back.
 */
using MelriLor.FenbeLio;
using System.Collections.Generic;
using UnityEngine;

public class PowerGemPointer : MonoBehaviour
{
    public GameObject Locator;

    public SpriteRenderer Pointer;

    public Gem Gem;
    
    const int RenderQueueTransparent = 3000;// Overlays
    Dictionary<Renderer, OriginalSetup> m_renderObjects = new Dictionary<Renderer, OriginalSetup>();
    
    struct OriginalSetup
    {
        public int sortingLayerID;
        public int sortingOrder;
        public int renderQueue;
    }

    void Start()
    {
        // Start runs after the code that instantiated the object, so a gem attached by Construct
        // straight after instantiation is already under Locator and gets recorded too.
        var renderers = Locator.GetComponentsInChildren<Renderer>();
        for (int i = 0, length = renderers.Length; i < length; i++)
        {
            var renderer = renderers[i];
            m_renderObjects[renderer] = new OriginalSetup()
            {
                sortingLayerID = renderer.sortingLayerID,
                sortingOrder = renderer.sortingOrder,
                renderQueue = renderer.material.renderQueue
            };
            
            renderer.material.renderQueue = RenderQueueTransparent;
            renderer.sortingLayerName = "Pointers";
            renderer.sortingOrder = 1;
        }
    }
    
    void OnDestroy()
    {
        ResetGemRenderQueue();
    }

    public void ResetGemRenderQueue()
    {
        foreach (var item in m_renderObjects)
        {
            // Renderers destroyed since Start compare equal to null and are skipped.
            if (item.Key != null)
            {
                var original = item.Value;
                var renderer = item.Key;
                
                renderer.sortingLayerID = original.sortingLayerID;
                renderer.sortingOrder = original.sortingOrder;
                renderer.material.renderQueue = original.renderQueue;
            }
        }
    }

    public PowerGemPointer Construct(Gem gem)
    {
        this.Gem = gem;
        this.Gem.DisablePositioning = true;
        gem.transform.localPosition = Vector3.zero;
        gem.transform.SetParent(Locator.transform, false);

        // The pointer sprite takes the gem element's colour; the method returns itself so it can
        // follow instantiation in one expression.
        Pointer.color = gem.Element.Colour;

        return this;
    }
}
