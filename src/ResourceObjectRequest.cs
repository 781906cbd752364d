using System.Collections;

/// <summary>
/// Simple wrapper class so that ResourceObject_t.Retain allows an IEnumerator to which it can obtain the requested Resource.
/// 
/// This also allows IEnumerator subscribers to the returned request to be abstracted from inner internal asset bundle methods.
/// </summary>
public class ResourceObjectRequest : IEnumerator
{
    /// <summary>
    /// The loader's own coroutine is only advanced when this request is enumerated; constructing
    /// the request starts nothing.
    /// </summary>
    public ResourceObjectRequest(IEnumerator loader, System.Type resourceType)
    {
        m_resourceType = resourceType;
        m_runner = Runner(loader);
    }

    public object Current
    {
        get
        {
            return m_runner.Current;
        }
    }

    public bool MoveNext()
    {
        return m_runner.MoveNext();
    }

    /// <summary>
    /// Reset does nothing, so a request can be enumerated only once.
    /// </summary>
    public void Reset()
    {
    }

    private IEnumerator Runner(IEnumerator loader)
    {
        while (loader.MoveNext())
        {
            // Each value is passed to Unity unchanged, so the wrapped loader's yield instructions
            // still take effect.
            yield return loader.Current;

            // The first value assignable to the resource type wins; after that, later values are
            // ignored, and Object is only set before that point.
            if(!Resource)
            {
                if (loader.Current != null && m_resourceType.IsAssignableFrom(loader.Current.GetType()))
                {
                    Resource = loader.Current as UnityEngine.Object;
                }
                else
                {
                    Object = loader.Current;
                }
            }
        }
    }

    public UnityEngine.Object Resource;
    public object Object;

    private IEnumerator m_runner;
    private System.Type m_resourceType;
}
