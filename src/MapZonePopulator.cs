/*
 * Binds a map region to the node populators placed in the scene. Populate stores the city, region
 * and neighbours, takes the element from the city's faction entry matching the territory name, and
 * sets tint and cameras. It then populates nodes in order, chaining each to the next and the last
 * to the next region's first node. Node updates repopulate the matching node. Clicks start a node,
 * start its cleanup or open its window. Bounds come from the local center and size on enable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MM;

using System;


[Serializable]
public class MapZonePopulator : MonoBehaviour
{
    // Node bits
    [SerializeField] private List<MapNodePopulator> m_nodes;

    // Bounds bits
    [SerializeField] private Vector3 m_center;
    [SerializeField] private Vector3 m_size;

    // Region stuff
    [SerializeField] [Header( "Region Stuff" )] private Text m_regionName;
    [SerializeField] private GameObject[] m_regionUnlocked;
    [SerializeField] private GameObject m_regionLine;

    // City bits
    [SerializeField] [Header( "City Stuff" )] private Canvas m_nextCityContainer;
    [SerializeField] private UberButton m_nextCityButton;
    [SerializeField] private Text m_nextCityButtonText;

    // Data
    Element.Type m_element;
    MapRegion m_region;
    MapRegion m_previousRegion;
    MapZonePopulator m_nextRegionPopulator;
    MapCityPopulator m_city;
    Bounds m_bounds;

    public List<MapNodePopulator> Nodes { get { return m_nodes; } set { m_nodes = value; } }
    public Text RegionName { set { m_regionName = value; } }
    public GameObject[] RegionUnlocked { set { m_regionUnlocked = value; } }

    public Bounds Bounds { get { return m_bounds; } }
    
    public Canvas NextCityContainer { get { return m_nextCityContainer; } set { m_nextCityContainer = value; } }
    public UberButton NextCityButton { get { return m_nextCityButton; } set { m_nextCityButton = value; } }
    public Text NextCityButtonText { get { return m_nextCityButtonText; } set { m_nextCityButtonText = value; } }

    public Element.Type Element { get { return m_element; } }
    public Definitions.MapZoneDefinition Definition { get { return m_region.Definition; } }

    protected Bounds CalculateBound()
    {
        Bounds bound = new Bounds();
        bound.center = transform.TransformPoint( m_center );

        // TransformDirection ignores scale, so only rotation changes the result. Example: m_size
        // (2,4,6) with a 90° Y turn gives extents with absolute values (6,4,2), so the size is
        // (6,4,2).
        Vector3 ext1 = transform.TransformDirection( Vector3.Scale( m_size, new Vector3( 1, 1, -1 ) ) );
        Vector3 ext2 = transform.TransformDirection( Vector3.Scale( m_size, new Vector3( 1, -1, 1 ) ) );
        Vector3 ext3 = transform.TransformDirection( Vector3.Scale( m_size, new Vector3( -1, 1, 1 ) ) );
        float maxX = Mathf.Max( Mathf.Abs( ext1.x ), Mathf.Abs( ext2.x ), Mathf.Abs( ext3.x ) );
        float maxY = Mathf.Max( Mathf.Abs( ext1.y ), Mathf.Abs( ext2.y ), Mathf.Abs( ext3.y ) );
        float maxZ = Mathf.Max( Mathf.Abs( ext1.z ), Mathf.Abs( ext2.z ), Mathf.Abs( ext3.z ) );
        bound.size = new Vector3( maxX, maxY, maxZ );

        return bound;
    }

    private void OnEnable()
    {
        // Paired with OnDisable, so only enabled zones listen to the static event.
        PlayerStateMapBase.MapNodeUpdated += OnMapNodeUpdated;

        // When a TravelDetailsNodePopulator sits on this object, its travel node supplies the
        // next-city container, button and text, replacing the serialized ones.
        TravelDetailsNodePopulator travelDetailsNodePopulator = GetComponent<TravelDetailsNodePopulator>();
        if( travelDetailsNodePopulator != null )
        {
            m_nextCityContainer = travelDetailsNodePopulator.GetNextCityContainer();
            m_nextCityButton = travelDetailsNodePopulator.GetNextCityButton();
            m_nextCityButtonText = travelDetailsNodePopulator.GetNextCityButtonText();
        }

        // Computed once per enable; moving the object later does not update Bounds.
        m_bounds = CalculateBound();
    }

    private void OnDisable()
    {
        PlayerStateMapBase.MapNodeUpdated -= OnMapNodeUpdated;
    }

    /// <summary>
    /// Matches by reference. Only populators filled by Populate have a Node, so index i is within
    /// m_region.Nodes. Here the last node gets a null next, not the next region's first node.
    /// </summary>
    private void OnMapNodeUpdated( MapNode node )
    {
        for( int i = 0; i < m_nodes.Count; ++i )
        {
            MapNode n = m_nodes[i].Node;
            if( n == node )
            {
                MapNodePopulator nextNodePopulator = i < ( m_nodes.Count - 1 ) ? m_nodes[i + 1] : null;
                StartCoroutine( m_nodes[i].Populate( m_region.Nodes[ i ], nextNodePopulator, this, m_city ) );
            }
        }
    }
    
    public IEnumerator Populate( MapRegion region, MapRegion previousRegion, MapZonePopulator nextRegionPopulator, MapCityPopulator city )
    {
        m_city = city;
        m_region = region;
        m_previousRegion = previousRegion;
        m_nextRegionPopulator = nextRegionPopulator;
        m_element = city.FactionElements.Find( f => f.Name == m_region.Definition.TerritoryName ).Element;

        var mapColouring = GetComponent<ElementalColouring>();
        mapColouring.CurrentElement = m_element;

        // A BoundsRaycaster is required on this object.
        GetComponent<BoundsRaycaster>().Camera = city.Camera;

        if( m_nextCityContainer != null )
        {
            m_nextCityContainer.worldCamera = city.Camera;
        }

		if( m_regionName )
		{
            m_regionName.SetText( m_region.Definition.TerritoryName ); 
		}

        if( m_regionLine != null )
        {
            // The connecting line shows only when a previous region exists.
            m_regionLine.SetActive( previousRegion != null );
        }

        // Example: 5 populators and 3 region nodes fill indices 0 to 2 and leave the rest
        // untouched.
        int count = Mathf.Min( m_nodes.Count, m_region.Nodes.Count );

        for( int i = 0; i < count; ++i )
        {
            // View is null only before the first Populate, so the click handler is subscribed once
            // across repeated calls.
            bool attach = m_nodes[i].View == null;

            MapNodePopulator nextNodePopulator = null;
            // Example: with count 3, node 0 leads to 1, node 1 leads to 2, and node 2 leads to the
            // next region's first node, if any.
            if( i < ( count - 1 ) )
            {
                nextNodePopulator = m_nodes[i + 1];
            }
            else if( m_nextRegionPopulator != null && m_nextRegionPopulator.m_nodes.Count > 0 )
            {
                nextNodePopulator = m_nextRegionPopulator.m_nodes[0];
            }

            // Yields on each node's coroutine, so nodes fill one after another.
            yield return m_nodes[i].Populate( m_region.Nodes[i], nextNodePopulator, this, city );

            if( attach )
            {
                m_nodes[i].View.MapNodeClicked += OnMapNodeClicked;
            }
        }

        UpdateUnlockedState();
    }
    

    private void UpdateUnlockedState()
    {
        if( m_regionUnlocked != null )
        {
            for( int i = 0; i < m_regionUnlocked.Length; ++i )
            {
                // These objects are active while the region is locked and hidden once it is
                // unlocked.
                m_regionUnlocked[ i ].SetActive( !m_region.Unlocked );
            }
        }
    }
    
    public Vector3 GetPosition( MapNode node )
    {
        for( int i = 0; i < m_nodes.Count; ++i )
        {
            if( m_nodes[ i ].Node == node )
            {
                return m_nodes[i].transform.position;
            }
        }

        // Returned when no populator holds the node, which cannot be told apart from a node at the
        // origin.
        return Vector3.zero;
    }

    private void OnMapNodeClicked( MapNode node )
    {
        MM.Log.DebugYellow( "node.Started: {0}", node.Started );
        MM.Log.DebugYellow( "node.Completed: {0}", node.Completed );
        MM.Log.DebugYellow( "node.CleanupStarted: {0}", node.CleanupStarted );

        // The city is told first; the node's state then picks one action.
        m_city.OnMapNodeClicked( node );

        if( !node.Started )
        {
            node.Start();
        }
        else if( node.Completed && !node.CleanupStarted )
        {
            StartCoroutine( NodeStartCleanup( node ) );
        }
        else
        {
            WindowFlow.Instance.Trigger( "MapNode", node );
        }
    }

    private IEnumerator NodeStartCleanup( MapNode node )
    {
        var request = MM.Online.Requests.Map.NodeStartCleanup( node );
        // The request's outcome is not read here.
        yield return request;
    }

    /// <summary>
    /// Grey shows the local box; yellow shows the world-space bounds from CalculateBound.
    /// </summary>
    protected void OnDrawGizmos()
    {
        Gizmos.color = Color.grey;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube( m_center, m_size );

        Bounds worldBounds = CalculateBound();
        Gizmos.color = Color.yellow;
        Gizmos.matrix = Matrix4x4.identity;
        Gizmos.DrawWireCube( worldBounds.center, worldBounds.size );
    }
}
