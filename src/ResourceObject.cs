using System;
using System.Collections;

using UnityEngine;

/// <summary>
/// A ScriptableObject defined at edit-time that internally only consists of a payload asset bundle guid and a name of a resource to load from it.
/// 
/// It's purpose is to act as a guid holder only for the ResourceObject system.
/// 
/// This system only manages payloads and asset bundles of .bytes asset bundles that have the extension removed.  Asset bundles can be in zip format, but
/// the AssetBundle object has to manage the dynamic asset bundle loading.
/// 
/// Since this class is a MonoBehaviour (ScriptableObject), the ID can be changed via the constructor if desired.
/// </summary>
[Serializable]
public class ResourceObject : ScriptableObject
{
    public string AssetGuid
    {
        get
        {
            return m_assetGuid;
        }
    }
    
    public bool ResourceLoaded
    {
        get { return m_loaded; }
    }

    public bool IsValid
    {
        get
        {
            return !string.IsNullOrEmpty(m_assetGuid);
        }
    }

    [SerializeField]
    private string m_assetGuid;

    [SerializeField]
    private ResourceObjectPath m_resourcePath;

    protected bool m_loaded;
    
    private bool m_loading;
    
    private int m_referenceCount;    

    // We reset the reference count on enable because we might disable a loader (lets say when showing an AlertBox window with
    // bundled assets and clicking something else and expecting the system to be in the same state as when we shut down the window.
    // For example our ResourceLoader classes will release our resource when they OnDisable.
    private void OnEnable()
    {
        // Every enable resets the count to zero, dropping any references held before the disable.
        m_referenceCount = 0;
    }

    /// <summary>
    /// Increments the reference count for this AssetBundleResource and if it is not loaded then kicks-off loading it.  Bundle
    /// does not attempt to guess that the resource is already in memory, so this will cause a ODR fetch/wait unless the resource
    /// is unloaded post-load.
    /// </summary>
    /// <returns></returns>
    public IEnumerator Retain()
    {
        // Post-increment: refCount is the count before this retain, so only the first retainer,
        // which sees 0, loads.
        int refCount = m_referenceCount++;

        yield return ResourceObjectsManager.Retain(RetainInternal(refCount));
    }

    private IEnumerator RetainInternal(int refCount)
    {
        // Later retainers poll until m_loaded is true; if the load never finishes, they wait
        // forever.
        if (refCount == 0 && m_loading == false)
        {
            m_loading = true;
            yield return Load();
            m_loading = false;
        }
        else
        {
            while (m_loaded == false)
            {
                yield return null;
            }
        }

        // It's possible that the callee decides not to wait for this method to complete and ResourceObject_t might be released quickly.
        if (m_referenceCount == 0)
        {
            // Pretend we didn't load.  Remove the reference.
            Unload();
        }
    }

    /// <summary>
    /// Only valid when the resource is already loaded; this never triggers a load.
    /// </summary>
    public void RetainImmediate()
    {
        m_referenceCount++;
    }

    /// <summary>
    /// Decrements the reference count, and if it is 0 and the resource is loaded then it unloads it.
    /// </summary>
    public void Release()
    {
        // The count is decremented even when not loaded; releasing more times than retained drives
        // it negative.
        if (--m_referenceCount == 0 && m_loaded)
        {
            Unload();
        }
    }
    
    /// <summary>
    /// Override this method to control how your ResourceObject is loaded - for a default implementation it will wait for the resource to load via ODR, stream it from disk etc.
    /// 
    /// Various methods that make use of syncronus loading might call Load() directly - accounting for side-effects.
    /// </summary>
    /// <returns>A coroutine the caller may WaitNow against.</returns>
    protected virtual IEnumerator Load()
    {
        // request.Resource is set only if some yielded value matched Type; otherwise Loaded
        // receives null.
        ResourceObjectRequest request = ResourceObjectsManager.LoadAsync(this);
        yield return request;

        //now we just make sure the request is used
        Loaded(request.Resource);
        m_loaded = true;
    }

    /// <summary>
    /// Unloads the resource in a default implementation: if the ResourceObjectsManager exists(not destroyed), and the forwards to allow inheritors to tell the unloaded Resource_t that
    /// we have unloaded it allowing them to do first pass dependency unloading.  Essentially we're telling our Resource_t to remove anything it might have loaded in Loaded.
    /// </summary>
    protected virtual void Unload()
    {
        // Subclasses drop their references first, before the manager may unload the bundle.
        Unloaded();

        // When our reference count reaches 0 - we tell the ResourceObject manager to unload us and it will tell
        // the AssetBundleLoader instance to Unload() should there no more references to that AssetBundle (on-demand-resource).
        if (SceneSingleton<ResourceObjectsManager>.Exists)
        {
            // Skipped during teardown, when the manager singleton is already gone.
            ResourceObjectsManager.UnloadResource(this);
        }

        m_loaded = false;
    }

    /// <summary>
    /// As this method is non-sealed, we 'hack' around the defacto standard that ScriptableObject classes are not generic to permit the System to
    /// return a correct 'cast result' instead of a core (Object) cast result.
    /// 
    /// Inheritors can override this method to return a constructor-given system.  This is the only way I managed to get around the
    /// subscriber not being able to cast the incoming Resource instance to our expected type T on ResourceManager.LoadAsync.
    /// 
    /// ResourceObjectRequest is used by the IEnumerator returned by ResourceObject.Retain which becomes what non-in-progress WWW does when subscribing
    /// to multiple coroutines this is wired up to.
    /// </summary>
    public virtual System.Type Type
    {
        get { return typeof(UnityEngine.Object); }
    }
    
    /// <summary>
    /// This event is raised when your ResourceObject is loaded by ODR.  This event is given a type T defined by the Resource_t implementation.
    /// </summary>
    protected virtual void Loaded(UnityEngine.Object resource)
    {
    }

    /// <summary>
    /// Used to inform the custom ResourceObject that we are about to be unloaded by ODR to allow it to unload references to other assets.  This technique is interesting in that we avoid
    /// any serialization of asset handles that cause PIT5 testcases for example).
    /// </summary>
    protected virtual void Unloaded()
    {
    }
}
