/*
 * Fills one map node. The first Populate retains m_normalNode, instantiates its view under this
 * object and tints it with the region's element. Later calls reuse that view and only repopulate
 * it. OnEnable reapplies the tint after the first Populate, and OnDestroy releases the retained
 * resource.
 */
using UnityEngine;
using System.Collections;
using MM;

public class MapNodePopulator : MonoBehaviour
{
    // Graphics
    [SerializeField] private GameObjectResource m_normalNode;
    [SerializeField] private GameObjectResource m_bossNode;
    [SerializeField] private GameObjectResource m_completedNode;
    [SerializeField] private GameObjectResource m_cleanupNode;

    /// <summary>
    /// The new Node prefab to use.
    /// </summary>
	public GameObjectResource NormalNode { set { m_normalNode = value; } }
	public GameObjectResource BossNode { set { m_bossNode = value; } }
    public GameObjectResource CompletedNode { set { m_completedNode = value; } }
    public GameObjectResource CleanupNode { set { m_cleanupNode = value; } }

    // Data/Other
    private MapNode m_node;
    private MapZonePopulator m_region;
    private MapNodeView m_nodeView;

    // Resources
    private GameObjectResource m_nodePrefab;

    public MapNode Node { get { return m_node; } }

    public MapNodeView View { get { return m_nodeView; } } 

    /// <summary>
    /// Sets the node.
    /// </summary>
    public IEnumerator Populate(MapNode node, MapNodePopulator nextNodePopulator, MapZonePopulator region, MapCityPopulator city)
    {
        m_node = node;

        // Null only before the first call, so repeated Populate calls from MapZonePopulator create
        // the view once.
        if( !m_nodePrefab )
        {
            m_nodePrefab = m_normalNode;

            // Yields on Retain before Asset is read for instantiation.
            yield return m_nodePrefab.Retain();

            GameObject instance = Instantiate( m_nodePrefab.Asset );
            instance.transform.SetParent( transform, false );

            m_nodeView = instance.GetComponent<MapNodeView>();

            m_region = region;

            ElementalColouring elementalColouring = m_nodeView.GetComponent<ElementalColouring>();
            if( elementalColouring )
            {
                elementalColouring.CurrentElement = m_region.Element;
            }
        }
		// Uses the region stored on the first call, not the region argument of later calls.
		m_nodeView.Populate( node, nextNodePopulator, m_region.Element, city );
    }

    private void OnEnable()
    {
        // m_region is set only when the view is created, so enabling before the first Populate
        // skips tinting.
        if ( m_region != null )
        {
            ElementalColouring elementalColouring = m_nodeView.GetComponent<ElementalColouring>();
            if( elementalColouring )
            {
                elementalColouring.CurrentElement = m_region.Element;
            }
        }
    }

    private void OnDestroy()
    {
        // Releases only when Retain was reached, keeping the pair balanced.
        if( m_nodePrefab )
        {
            m_nodePrefab.Release();
        }
    }
}
