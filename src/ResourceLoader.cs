using System.Collections;

using UnityEngine;

/// <summary>
/// Extends a MonoBehaviour to be consumed by the ResourceLoaders factory
/// to allow transfer of objects from a disk-based system to a multi-file and download based system
/// across several files.
/// 
/// This class also performs loading and retaining of a ResourceObject and assigns the result
/// to a resource.
/// </summary>
public abstract class ResourceLoader<T> : MonoBehaviour where T: UnityEngine.Object
{
    /// <summary>
    /// Called when a ResourceObject is loaded as opposed to already being loaded.  Should make a decision 
    /// whether to copy or otherwise store the T within.  Usually you would use a resource Consumer adapter
    /// if this is just a GameObject asset.
    /// </summary>
    /// <param name="resource"></param>
    protected abstract void Retained(T resource);
    
    /// <summary>
    /// Some resources may need to be copied and may have additional fields in the MonoBehaviour to actually
    /// handle this in this event.
    /// </summary>
    protected abstract void Released();
    
    /// <summary>
    /// Allows assignment of ResourceObject types.
    /// </summary>
    public Resource<T> Resource
    {
        get
        {
            return m_resource;
        }
        // Only a change of reference triggers Load. Assigning the same resource again does
        // nothing, which CascadedResourceLoader relies on.
        set
        {
            if (m_resource != value)
            {
                m_resource = value;
                Load();
            }
        }
    }

    /// <summary>
    /// Helper for a loading spinner the Loader can show when a large payload bundle is being loaded.
    /// </summary>
    [SerializeField]
    protected GameObject m_loadingSpinner;
    
    /// <summary>
    /// m_resource is the requested resource, m_loadingResource the one whose Retain is in flight,
    /// and m_referencedResource the one this loader counts a reference on.
    /// </summary>
    private Resource<T> m_resource; // Marked as loadable (Retain ran) but not referenced (Retained ran).
    private Resource<T> m_loadingResource; // Marked as loadable but not loaded.
    private Resource<T> m_referencedResource; // Marked as referenced.    

    private void OnEnable()
    {
        Load();
    }

    /// <summary>
    /// Disabling always releases the reference, and enabling retains it again, so the counts follow
    /// active state.
    /// </summary>
    private void OnDisable()
    {
        Unload();
    }

    // Try to load the resource if we have one assigned.
    private void Load()
    {
        // Will infinitely loop if we call Resource = Resource; with object disabled
        // where this method will be invoked.  Guard against it.
        if (!isActiveAndEnabled)
        {
            return;
        }
        
        // Releases any previous resource first, so this loader never holds two references at once.
        Unload();

        if (m_resource != null && m_resource != m_referencedResource)
        {
            // ResourceObject+Retained
            if (m_resource.ResourceLoaded)
            {
                // Loaded already, so the count is taken synchronously and Retained runs within
                // this call.
                m_resource.RetainImmediate();
                m_referencedResource = m_resource;

                Retained(m_referencedResource);
            }
            else
            {
                StartCoroutine(Load(m_resource));
            }
        }
    }

    // Unload and release our resource unload via virtual method and create reset.
    private void Unload()
    {
        // Clearing m_loadingResource tells a Retain that is in flight to skip Retained when it
        // finishes.
        m_loadingResource = null;

        if (m_referencedResource != null)
        {
            Released();
            m_referencedResource.Release();
            m_referencedResource = null;
        }
    }

    // Checks to see if a resource is already loading before executing the coroutine.
    private IEnumerator Load(Resource<T> resource)
    {
        Resource<T> localResource = null;
        
        // Skips the load if the resource was swapped, is already referenced, or already loading.
        if (m_resource == resource && m_referencedResource != resource && m_loadingResource != resource)
        {
            if (m_loadingSpinner != null)
            {
                m_loadingSpinner.SetActive(true);
            }
            
            localResource = resource;

            m_loadingResource = resource;
            // The reference is recorded before Retain yields, so an Unload during the wait still
            // calls Release and keeps the count balanced.
            m_referencedResource = resource;

            yield return resource.Retain();

            // The loader was unloaded or reassigned while waiting, so Released has already run;
            // skip Retained so no instance leaks.
            if (localResource != m_loadingResource)
            {
                if (m_loadingSpinner != null)
                {
                    m_loadingSpinner.SetActive(false);
                }
                
                yield break;
            }

            m_loadingResource = null;

            if (m_loadingSpinner != null)
            {
                m_loadingSpinner.SetActive(false);
            }
            
            Retained(m_referencedResource);
        }
    }
}
