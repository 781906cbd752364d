/*
 * Typed wrappers and loaders built on the resource-object system. Resource<T> caches the loaded
 * asset cast to T, and the subclasses bind concrete asset types or scenes. The loader components
 * copy a retained sprite into a SpriteRenderer or a UI Image and clear it again on release.
 */
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Resource<T> : ResourceObject where T : Object
{
    private T m_resource = null;

    public T Asset { get { return m_resource; } }

    public override System.Type Type { get { return typeof(T); } }

    protected override void Loaded(Object resource)
    {
        // An asset of another type leaves the cache null, because as yields null instead of
        // throwing.
        m_resource = resource as T;
    }

    protected override void Unloaded()
    {
        m_resource = null;
    }

    public static implicit operator T(Resource<T> thiz)
    {
        // The wrapper's own truth test is checked first, so a missing wrapper converts to null.
        return thiz ? thiz.m_resource : null;
    }
}

public class SceneResource : Resource<Object>
{
    public Scene Scene { get; private set; }

    protected override IEnumerator Load()
    {
        ResourceObjectRequest request = ResourceObjectsManager.LoadSceneAsync(this);
        yield return request;
        // The request's Object is cast to Scene once the load finishes; Unload later uses this
        // Scene's name.
        Scene = (Scene)request.Object;
    }

    protected override void Unload()
    {
        ResourceObjectsManager.UnloadScene(this);
    }
}

public class ScriptableObjectResource : Resource<ScriptableObject>
{
}

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteRendererResourceLoader : ResourceLoader<Sprite>
{
    [SerializeField]
    private SpriteRenderer m_spriteRenderer = null;

    public SpriteRenderer Renderer
    {
        get { return m_spriteRenderer; }
    }

    protected override void Retained(Sprite sprite)
    {
        m_spriteRenderer.sprite = sprite;
    }

    protected override void Released()
    {
        m_spriteRenderer.sprite = null;
    }
}

[System.Serializable]
public class SpriteResource : Resource<Sprite>
{
}


[RequireComponent(typeof(Image))]
public class SpriteResourceLoader : ResourceLoader<Sprite>
{
    [SerializeField]
    private Image m_image = null;

    public event System.Action<Image> OnRetained = (a) => { };

    protected override void Retained(Sprite sprite)
    {
        m_image.sprite = sprite;
        // The Image is visible only while a sprite is retained; OnRetained fires after the sprite
        // is set.
        m_image.enabled = true;
        OnRetained(m_image);
    }

    protected override void Released()
    {
        m_image.sprite = null;
        m_image.enabled = false;
    }
}
