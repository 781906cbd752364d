/*
 * Turns pointer input into tap, hold and release events. A press records its start time and
 * notifies the scene's TapAndHold, and Update promotes it to a hold once HoldTime passes. Release
 * then fires OnReleased for holds or OnTapped for short presses. Dragging past a small distance,
 * or leaving the element when release on exit is set, notifies TapAndHold or resets the press.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class Holdable : UIBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerUpHandler, IPointerExitHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	public float HoldTime = 0.5f; // time it takes for a hold to trigger
	public float TapTime = 0.15f; // time below which we say it was a tap (not currently used)
	public float AppearTime = 0.1f; // the time it takes to pop in
	public DragAction ActionOnDrag = DragAction.PreventDragWhenHeld;


	public UnityEvent OnTapped;
	public UnityEvent OnHeld;
	public UnityEvent OnReleased;

    //add for point enter touch
    public UnityEvent OnPointEnter;

    private const float m_minTapDistance = 3f;
    /// <summary>
    /// Compared with the squared drag distance of screen positions divided by DPI, so 0.05
    /// corresponds to a distance of about 0.22.
    /// </summary>
    private const float m_dragCancelThreshold = 0.05f;

    [HideInInspector]
    public bool AllowTap = true;

    [HideInInspector]
    public bool AllowHold = true;

    public enum DragAction
	{
		ReleaseOnDrag,
		PreventDragWhenHeld
	}

	private bool m_isHeld = false;
	/// <summary>
	/// Measured from the press timestamp, so it is only meaningful while the pointer is down.
	/// </summary>
	public float HeldTime { get { return Time.realtimeSinceStartup - m_heldTimer; } }
	private bool m_isPointerDown = false;
	private float m_heldTimer = 0f;
	private int m_tapCount = 0;
	private bool m_isHolding = false;

	[SerializeField]
	private bool m_allowReleaseOnExit;

	public bool AllowReleaseOnExit
	{
		get { return m_allowReleaseOnExit; }
		set { m_allowReleaseOnExit = value; }
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		m_isHeld = false;
		m_isPointerDown = false;
		m_tapCount = 0;
	}

	void Update()
	{
		// Fires once per press because m_isHeld blocks repeats; m_isHolding is set even when the
		// hold event is suppressed.
		if (m_isPointerDown && !m_isHeld && HeldTime >= HoldTime)
		{
			m_isHeld = true;

            if (AllowHold && NUF.HoldEnabled())
            {
                OnHeld.Invoke();
            }

			m_isHolding = true;
        }
	}
    #region Drag 
	private bool m_dragging = false;
    private Vector2 m_dragStartPosition;

    public void OnBeginDrag(PointerEventData eventData)
	{
        m_dragging = true;
        m_dragStartPosition = eventData.position / ScreenUtils.DPI;
    }

    public void OnDrag(PointerEventData eventData)
	{
        if (m_dragging)
		{
            Vector2 currentPosition = eventData.position / ScreenUtils.DPI;
            Vector2 distance = currentPosition - m_dragStartPosition;
            float sqrMagnitude = distance.sqrMagnitude;
           
            if ( sqrMagnitude > m_dragCancelThreshold)
			{
				// Past the threshold, TapAndHold is always told the press ended; the element's own
				// state resets only when release on exit is allowed.
				SceneSingleton<TapAndHold>.Instance.OnHoldableUp(this, eventData);

				if (m_allowReleaseOnExit)
				{
					m_isPointerDown = false;
					m_isHeld = false;
					m_heldTimer = 0f;
					m_isHolding = false;

					m_dragging = false;
				}
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
	{
        m_dragging = false;
    }
    #endregion

    #region Pointer Interface
    public void OnPointerDown(PointerEventData eventData)
	{
		m_isPointerDown = true;

		m_heldTimer = Time.realtimeSinceStartup;

		SceneSingleton<TapAndHold>.Instance.OnHoldableDown(this, eventData);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		// Ignores an up after a drag or exit has already reset the press.
		if (!m_isPointerDown)
			return;

		// With HoldTime 0.5, a release at 0.3 seconds fires OnTapped; at 0.7 seconds Update has
		// already marked the press held, so OnReleased fires.
		if (m_isHeld)
		{
			OnReleased.Invoke();
		}
		else if (HeldTime < HoldTime)
		{
			m_tapCount++;

			OnTapped.Invoke();
		}

		SceneSingleton<TapAndHold>.Instance.OnHoldableUp(this, eventData);
		m_isPointerDown = false;
		m_isHeld = false;
		m_heldTimer = 0f;

		m_isHolding = false;
	}

    public void OnPointerEnter(PointerEventData eventData)
	{
        OnPointEnter.Invoke();
		// Re-entering during an ongoing hold restores the held state and fires OnHeld again,
		// checking only AllowHold.
		if (m_isHolding)
		{
			m_heldTimer = HoldTime;
			m_isHeld = true;
			m_isPointerDown = true;
			if (AllowHold)
			{
				OnHeld.Invoke();
			}
		}
    }

    public void OnPointerExit(PointerEventData eventData)
	{
		if (m_allowReleaseOnExit)
		{
			if (m_isHeld)
			{
				OnReleased.Invoke();
			}

			m_isPointerDown = false;
			m_isHeld = false;
			m_heldTimer = 0f;

			m_isHolding = false;
		}
    }
    #endregion
}
