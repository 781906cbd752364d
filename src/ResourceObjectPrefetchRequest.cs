/// <summary>
/// Base prefetch request that counts as already done: IsPrefetched returns true, so Progress is 1,
/// and Update and Clear do nothing.
/// </summary>
public class ResourceObjectPrefetchRequest
{
    public string Key;
    public bool Retain;

    public virtual bool IsPrefetched
    {
        get { return true; }
    }

    public virtual float Progress
    {
        get { return IsPrefetched ? 1 : 0; }
    }

    public virtual float SystemPriority { get; set; }

    public virtual void Update()
    {
        // no-op
    }

    public virtual void Clear()
    {
        // no-op
    }
}
