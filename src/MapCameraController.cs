/*
 * Pans a map camera along one axis in three ways: by left-button drags from the UI event system,
 * by scripted scrolls toward a Transform, and by inertia after a drag ends. The drag handlers only
 * record an anchor point and an offset on the Ground plane. LateUpdate applies that offset and
 * derives a velocity from it, decays that velocity or damps toward any scroll target, and then
 * clamps both the camera and its look-at point to the Bounds z range. Awake reads the camera's
 * transform, so m_camera must be set by then.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapCameraController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IInitializePotentialDragHandler
{
	public Camera Camera
	{
		set { m_camera = value; }
	}

	public Renderer FocusCollider
	{
		set { m_focusCollider = value; }
	}

	/// <summary>
	/// Casts a ray from the camera along its forward direction onto Ground. Get returns the hit
	/// point, or Vector3.zero when the ray misses. Set moves the camera by the gap to the wanted
	/// point, masked by m_moveAxis: with the default forward axis, a hit at z 10 and a value at z
	/// 14 move the camera 4 along z only. Set also clears any scroll target.
	/// </summary>
	public Vector3 LookAt
	{
		get
		{
			Ray ray;
			float distance;

			ray = new Ray(m_locator.position, m_locator.forward);
			if (Ground.Raycast(ray, out distance))
				return ray.GetPoint(distance);

			return Vector3.zero;
		}
		set
		{
			Ray ray;
			float distance;

			ray = new Ray(m_locator.position, m_locator.forward);
			if (Ground.Raycast(ray, out distance))
			{
				Vector3 point;

				point = ray.GetPoint(distance);
				m_locator.position += Vector3.Scale(value - point, m_moveAxis);
				m_ScrollTarget = null;
			}
		}
	}

	/// <summary>
	/// Only the z range is read, to clamp the camera and its look-at point each frame.
	/// </summary>
	public Bounds Bounds;
	public Plane Ground;

	public Bounds ColliderBounds
	{
		get
		{
			return m_focusCollider.bounds;
		}
	}

	[SerializeField] private Camera m_camera;
	[SerializeField] private Renderer m_focusCollider;

	/// <summary>
	/// Component-wise mask applied to drag and look-at offsets; a zero component locks that world
	/// axis.
	/// </summary>
	[SerializeField] private Vector3 m_moveAxis = Vector3.forward;
	/// <summary>
	/// Fraction of inertia speed kept per second: at 0.15 with a 0.02 s frame, the z speed is
	/// multiplied by 0.15^0.02, about 0.963.
	/// </summary>
	[SerializeField] private float m_decelerationRate = 0.15f;

	[SerializeField] private float m_ScrollDuration = 0.3f;

	private Vector3 m_target;
	private bool m_dragging;
	private bool m_dragValid;

	private Vector3 m_velocity;
	private Vector3 m_previousPosition;

	private Transform m_locator;

	/// <summary>
	/// Pending drag offset, written by OnDrag and consumed by the next LateUpdate.
	/// </summary>
	private Vector3 m_locatorPosition = Vector3.zero;

	private Transform m_ScrollTarget;

	// Use this for initialization
	void Awake()
	{
		m_locator = m_camera.transform;

		m_previousPosition = m_locator.localPosition;
		m_ScrollTarget = null;
	}

	public void ScrollTo(Transform scrollTarget)
	{
		m_ScrollTarget = scrollTarget;
	}

	void LateUpdate()
	{
		if (SceneSingleton<TutorialView>.Exists && SceneSingleton<TutorialView>.Instance.Viewing)
		{
			return;
		}
		
		Vector3 currentPosition;
		Transform scrollTarget;

		currentPosition = m_locator.localPosition;
		// Saved because setting LookAt below clears m_ScrollTarget; it is restored at the end so a
		// scroll carries on across frames.
		scrollTarget = m_ScrollTarget;

		if (m_ScrollTarget != null)
		{
			LookAt = Vector3.SmoothDamp(LookAt, m_ScrollTarget.position, ref m_velocity, m_ScrollDuration);
		}
		else
		{
			if (!m_dragging && m_velocity != Vector3.zero)
			{
				// Only the z component decays and moves the camera; once it drops below 1 unit per
				// second it snaps to zero, so the glide ends.
				m_velocity[2] *= Mathf.Pow(m_decelerationRate, Time.deltaTime);
				if (Mathf.Abs(m_velocity[2]) < 1f) m_velocity[2] = 0f;

				m_locator.localPosition = new Vector3(m_locator.localPosition.x, m_locator.localPosition.y, m_locator.localPosition.z + m_velocity[2] * Time.deltaTime);
			}
			else if (m_dragging)
			{
				// Moves the camera against the pointer's ground offset from the drag anchor, so
				// the grabbed point follows the pointer. The velocity measured from this move
				// carries on as inertia after release.
				m_locator.localPosition -= m_locatorPosition;
				m_locatorPosition = Vector3.zero;
				m_velocity = (m_locator.localPosition - m_previousPosition) / Time.deltaTime;
			}
		}

		// Clamping the camera, then setting LookAt to a clamped copy of itself, keeps both inside
		// the Bounds z range.
		m_locator.position = new Vector3(m_locator.position.x, m_locator.position.y, Mathf.Clamp(m_locator.position.z, Bounds.min.z, Bounds.max.z));
		Vector3 newLookAt = LookAt;
		LookAt = new Vector3(newLookAt.x, newLookAt.y, Mathf.Clamp(newLookAt.z, Bounds.min.z, Bounds.max.z));
		if (m_previousPosition != m_locator.localPosition)
			m_previousPosition = m_locator.localPosition;

		m_ScrollTarget = scrollTarget;
	}

	public void OnInitializePotentialDrag(PointerEventData eventData)
	{
		// Only the left button counts. Pressing over an object that has a Button in its parents
		// disables the drag, and any inertia or damping velocity is stopped.
		if (eventData.button != PointerEventData.InputButton.Left) return;
		m_dragValid = true;
		if (eventData.pointerPressRaycast.gameObject != null)
			m_dragValid = eventData.pointerCurrentRaycast.gameObject.GetComponentInParent<Button>() == null;
		m_velocity = Vector2.zero;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left) return;

		if (!m_dragging && m_dragValid)
		{
			Ray ray;
			float distance;

			ray = m_camera.ScreenPointToRay(eventData.position);
			if (Ground.Raycast(ray, out distance))
			{
				// Ground point under the pointer when the drag starts; OnDrag measures later
				// offsets from it.
				m_target = ray.GetPoint(distance);
				m_dragging = true;
				m_ScrollTarget = null;
			}
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left) return;

		if (m_dragging)
		{
			m_dragging = false;
			// Discards any offset not yet applied; m_velocity is kept so LateUpdate can glide on.
			m_locatorPosition = Vector3.zero;
			eventData.Use();
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (m_dragging)
		{
			Ray ray;
			float distance;

			ray = m_camera.ScreenPointToRay(eventData.position);
			if (Ground.Raycast(ray, out distance))
			{
				Vector3 point;

				point = Vector3.Scale(ray.GetPoint(distance) - m_target, m_moveAxis);
				m_locatorPosition = point;
			}
		}
	}
}
