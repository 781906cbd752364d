/*
 * Lets the EventSystem hit-test an invisible box instead of colliders or graphics. Awake turns the
 * box given by m_center and m_size into a world axis-aligned Bounds and caches it. Raycast then
 * reports a hit whenever the camera ray through the pointer meets that cached box. Because the box
 * is cached, moving or rotating the transform later does not move the hit area, while the gizmo
 * recomputes it on every draw.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class BoundsRaycaster : BaseRaycaster
{
	[SerializeField]
	private Camera m_camera;
	[SerializeField]
	private Vector3 m_center;
	[SerializeField]
	private Vector3 m_size;

	private Bounds m_bounds;

	public Camera Camera
	{
		get
		{
			return m_camera;
		}
		set
		{
			m_camera = value;
		}
	}
	
	public override Camera eventCamera
	{
		get
		{
			return m_camera;
		}
	}

	protected override void Awake()
	{
		// With no camera assigned, falls back to WindowManager's camera; the cached bounds below
		// depend on the transform at this moment.
		m_camera = m_camera ? m_camera : WindowManager.Instance.Camera;
		m_bounds = CalculateBound();
	}

	protected Bounds CalculateBound()
	{
		// calculate AABB for oriented bounds
		Bounds aabb = new Bounds();
		aabb.center = transform.TransformPoint( m_center );
		
		// A corner and its opposite corner give the same absolute values, so these four sign
		// patterns cover all eight box corners. TransformDirection ignores the transform's scale,
		// so m_size acts in world units. Example: with no rotation all four vectors have absolute
		// value m_size; size (2,1,1) turned 45° about y gives an x extent of (2+1)·0.707 ≈ 2.12.
		Vector3 right = transform.TransformDirection( Vector3.Scale( m_size, new Vector3( 1, 1, -1 ) ) );
		Vector3 up = transform.TransformDirection( Vector3.Scale( m_size, new Vector3( 1, -1, 1 ) ) );
		Vector3 forward = transform.TransformDirection( Vector3.Scale( m_size, new Vector3( -1, 1, 1 ) ) );
		Vector3 diagonal = transform.TransformDirection( m_size );
		// Each world extent is the largest absolute component among the four rotated,
		// sign-flipped size vectors.
		float width = Mathf.Max( Mathf.Abs( right.x ), Mathf.Abs( up.x ), Mathf.Abs( forward.x ), Mathf.Abs( diagonal.x ) );
		float height = Mathf.Max( Mathf.Abs( right.y ), Mathf.Abs( up.y ), Mathf.Abs( forward.y ), Mathf.Abs( diagonal.y ) );
		float depth = Mathf.Max( Mathf.Abs( right.z ), Mathf.Abs( up.z ), Mathf.Abs( forward.z ), Mathf.Abs( diagonal.z ) );
		aabb.size = new Vector3( width, height, depth );

		return aabb;
	}

	public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
	{
		// do raycast to the bounds
		float distance;
		Ray ray = m_camera.ScreenPointToRay( eventData.position );
		// IntersectRay yields the distance along the ray; ScreenPointToRay gives a unit direction,
		// so this is in world units and GetPoint below lands on the box surface.
		if (m_bounds.IntersectRay( ray, out distance ))
		{
			// Index is this result's position in the shared list; the sorting layer and order are
			// fixed values, so every hit from this raycaster ranks the same.
			var result = new RaycastResult
			{
				gameObject = gameObject,
				module = this,
				distance = distance,
				screenPosition = eventData.position,
				index = resultAppendList.Count,
				sortingLayer = 20,
				sortingOrder = 0,
				worldPosition = ray.GetPoint( distance )
			};
			resultAppendList.Add( result );
		}
	}

	/// <summary>
	/// The white cube is the oriented box in local space (including scale); the green cube is the
	/// world AABB recomputed from the current transform, not the one cached in Awake.
	/// </summary>
	protected void OnDrawGizmos()
	{
		Gizmos.color = Color.white;
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube( m_center, m_size );

		var bounds = CalculateBound();
		Gizmos.color = Color.green;
		Gizmos.matrix = Matrix4x4.identity;
		Gizmos.DrawWireCube( bounds.center, bounds.size );
	}
}
