using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Used to share a resource.  For each unique resource we want to use across multiple ResourceLoader objects
/// we add it to a ResourceLoadQueue which will:
/// 
///     - Clones the resource once (which increases the resource load count).
///     - Assigns the resource to each ResourceLoader.
///     - Attaches (not clones) the cloned resource instance to each attached resource loader.
/// 
/// Should previous load queues contain the same resource defined in our later queue - any GameObject instances
/// are deleted and re-instanced for the newer queue.
/// </summary>
public class CascadedResourceLoader : SceneSingleton<CascadedResourceLoader>
{
    /// <summary>
    /// A queue of ResourceLoadQueue objects that are pending or in execution.
    /// </summary>
    private Queue<ResourceLoadQueue> m_queue = new Queue<ResourceLoadQueue>();

    /// <summary>
    /// Queues run one at a time in arrival order. Only the first enqueue starts the coroutine;
    /// later ones are picked up by the loop already running.
    /// </summary>
    public void AddResourceQueue(ResourceLoadQueue item)
    {
        m_queue.Enqueue(item);

        // A count above one means ExecutePendingQueue is already running and will reach this item,
        // so starting a second coroutine would run queues in parallel.
        if (m_queue.Count > 1) return;

        StartCoroutine(ExecutePendingQueue());
    }

    /// <summary>
    /// The head stays in the queue while it loads, so the count stays above zero and
    /// AddResourceQueue does not start a second runner.
    /// </summary>
    private IEnumerator ExecutePendingQueue()
    {
        while (m_queue.Count > 0)
        {
            var item = m_queue.Peek();

            // An invalidated queue is dropped without loading. A queue invalidated mid-load still
            // finishes Load, which unloads its entries.
            if (item.Invalidated)
            {
                m_queue.Dequeue();
                continue;
            }

            yield return item.Load();

            m_queue.Dequeue();
        }
    }

    /// <summary>
    /// A load queue uses the crash to allow multiple ResourceLoader objects to reference the same resourc loaded
    /// from the ResourceObjectsManager.  All resource loaders in a queue will wait for the resource to be retained
    /// and then reference it.  Queues are executed by the CascadedResourceLoader.
    /// </summary>
    public class ResourceLoadQueue
    {
        /// <summary>
        /// Entries are held as given; an empty array loads nothing and completes straight away.
        /// </summary>
        private ResourceLoadEntry[] Entries;
        public bool Invalidated { get; private set; }

        public ResourceLoadQueue(params ResourceLoadEntry[] entries)
        {
            Entries  = entries;
        }

        public void Invalidate()
        {
            Invalidated = true;
        }

        /// <summary>
        /// Loading starts on every entry before waiting on any, so the loads overlap. The total
        /// wait is about the slowest entry, not the sum.
        /// </summary>
        public IEnumerator Load()
        {
            int count = Entries.Length;

            for (int i = 0; i < count; i++)
            {
                Entries[i].Load();
            }

            for (int i = 0; i < count; i++)
            {
                // The lambda captures the loop variable i. That is safe only because each
                // WaitUntil is finished before i advances.
                yield return new WaitUntil(() => Entries[i].Loaded || Invalidated);
            }

            // Unload only clears loaders still pointing at this entry's resource, so a loader that
            // a later queue has reassigned is left alone.
            if (Invalidated)
            {
                //If invalidated we could potentially have loaded a resource - use the loaders to unload them safely.
                for (int i = 0; i < count; i++)
                {
                    //These take it on faith that the object that told us to load should have honoured that process and unload only
                    //if nothing already has references so far.
                    Entries[i].Unload();
                }
            }
        }
    }

    /// <summary>
    /// Loaded must become true at some point, or the queue must be invalidated; otherwise the queue
    /// and every queue behind it wait forever.
    /// </summary>
    public abstract class ResourceLoadEntry
    {
        public bool Loaded { get; protected set; }

        public abstract void Load();
        public abstract void Unload();
    }

    // We pass in a common prefab to each ResourceLoader and let them work the rest out themselves.
    // Should we wish to change over to synchronously loading ResourceObject instances we can restructure the queue.
    public class GameObjectResourceLoadEntry : ResourceLoadEntry
    {
        private GameObjectResource Resource;
        private GameObjectResourceLoader Loader;

        public GameObjectResourceLoadEntry(GameObjectResource resource, GameObjectResourceLoader loader)
        {
            Resource = resource;
            Loader = loader;
        }

        public override void Load()
        {
            // The loader already holds this resource. Setting it again would be a no-op, so
            // OnRetained would never fire and Loaded would never be set.
            if (Loader.Resource == Resource)
            {
                Loaded = true;
                return;
            }

            // A null resource raises no OnRetained, so it counts as loaded at once.
            Loaded = Resource == null;
            // The handler is subscribed before the assignment because the resource may already be
            // loaded. In that case Retained, and OnRetained, run synchronously inside the setter.
            Loader.OnRetained += OnLoaded;
            Loader.Resource = Resource;

            // Set the loader.Resource is going to trigger Loader to load the resource for us - we assume this is going to make sure
            // the loader increments the resource count anyway.
        }

        public override void Unload()
        {
            if (Loader.Resource == Resource)
            {
                Loader.Resource = null;
            }
        }

        /// <summary>
        /// The handler unsubscribes itself, so later retains on the same loader do not touch this
        /// entry.
        /// </summary>
        private void OnLoaded(GameObject instance)
        {
            Loader.OnRetained -= OnLoaded;
            Loaded = true;
        }
    }

    // Exactly the same as GameObjectResourceLoadEntry - maybe there is a proper class hierarchy we want to utilise.
    public class SpriteResourceLoadEntry : ResourceLoadEntry
    {
        private SpriteResource Resource;
        private SpriteResourceLoader Loader;

        public SpriteResourceLoadEntry(SpriteResource resource, SpriteResourceLoader loader)
        {
            Resource = resource;
            Loader = loader;
        }

        /// <summary>
        /// Same rules as GameObjectResourceLoadEntry.Load: an unchanged resource or a null one
        /// counts as loaded, and the handler is subscribed before the assignment.
        /// </summary>
        public override void Load()
        {
            if (Loader.Resource == Resource)
            {
                Loaded = true;
                return;
            }

            Loaded = Resource == null;
            Loader.OnRetained += OnLoaded;
            Loader.Resource = Resource;
        }

        public override void Unload()
        {
            if (Loader.Resource == Resource)
            {
                Loader.Resource = null;
            }
        }

        private void OnLoaded(UnityEngine.UI.Image image)
        {
            Loader.OnRetained -= OnLoaded;
            Loaded = true;
        }
    }
}
