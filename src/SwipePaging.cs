/*
 * Detects horizontal page swipes over its own RectTransform by polling touch or mouse input each
 * frame. A fast enough swipe becomes a page-left or page-right request on SwipePagingSingleton.
 * Pointer enter and exit events keep m_insideRect current, and a drag only starts while it is
 * true. Positions are divided by ScreenUtils.DPI so that distances are in inches. Each enabled
 * instance registers with the singleton so that drags can be cancelled together.
 */
using Fabric;
using UnityEngine;
using UnityEngine.EventSystems;

public class SwipePaging : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private Vector2 m_startPosition;
    private float m_startTime;

    private const float m_minSwipeSpeed = 1.25f;
    private const float m_minSwipeDistance = 0.2f; // in inches
    private const float m_minSwipeAngle = 0f;

    private bool m_dragging = false;
    private bool m_dragSucceeded = false;
    private bool m_mouseDown = false;
    private bool m_insideRect = false;

    private Camera m_camera = null;
    private RectTransform m_rectTransform = null;
    private SwipePagingSingleton m_swipeController = null;

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        m_insideRect = false;
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        m_insideRect = true;
    }

    private void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        m_camera = SceneSingleton<WindowManager>.Instance.Camera;
        m_swipeController = SceneSingleton<SwipePagingSingleton>.Instance;
        m_swipeController.AddSwipeHandler(this);
    }

    private void OnDisable()
    {
        m_camera = null;
        m_swipeController.RemoveSwipeHandler(this);
    }

    /// <summary>
    /// Public so the singleton can cancel every handler. It also forgets whether the pointer is
    /// inside, which only the next pointer enter restores.
    /// </summary>
    public void Reset()
    {
        m_dragging = false;
        m_dragSucceeded = false;
        m_mouseDown = false;
        m_insideRect = false;
    }

    private void Update()
    {
        Vector2 touchPos = GetTouchPos();
        
        if (TouchBegan())
        {
            if (m_dragging == false && m_insideRect == true)
            {
                m_dragging = true;
                m_dragSucceeded = false;

                // With no touch support, m_mouseDown marks the mouse button as held, since there
                // is no Moved phase to poll.
                if (Input.touchSupported == false)
                    m_mouseDown = true;

                m_startPosition = touchPos / ScreenUtils.DPI;
                m_startTime = Time.time;
            } 
        } 

        // The drag is tested on every frame a touch moves or the mouse is held, so a swipe can
        // succeed before release.
        if ((Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved) || m_mouseDown)
        {
            if (m_dragging == true)
            {
                ProcessDrag(touchPos);
            }
        }
        
        if (Input.touchCount > 0)
        {
            // On release, a drag that has not yet succeeded gets one last check at the final
            // position.
            if (Input.GetTouch(0).phase == TouchPhase.Ended && m_dragging == true)
            {
                if(m_dragSucceeded == false)
                {
                    ProcessDrag(touchPos);
                }

                m_dragging = false;
            }
        }

        if (!Input.touchSupported && m_mouseDown && Input.GetMouseButtonUp(0) && m_dragging)
        {
            if(m_dragSucceeded == false)
            {
                ProcessDrag(touchPos);
            }

            m_mouseDown = false;
            m_dragging = false;
        }
	}

    private void ProcessDrag(Vector2 position)
    {
        // Leaving the rect mid-drag cancels the gesture.
        if(!m_insideRect)
        {
            Reset();
            return;
        }

        Vector2 currentSwipe = position / ScreenUtils.DPI;
        Vector2 relativeSwipe = currentSwipe - m_startPosition;

        // This is the squared length in inches, and both the 0.2 threshold and the speed use it.
        // For example, a 0.6 inch swipe gives 0.36, and over 0.25 s that is a speed of 1.44, which
        // passes.
        float swipeDistance = relativeSwipe.sqrMagnitude;
        // A purely vertical swipe divides by zero x and gives 90 degrees. No movement at all gives
        // NaN, which fails every comparison below.
        float swipeAngle = Mathf.Atan(relativeSwipe.y / relativeSwipe.x) * Mathf.Rad2Deg;
        float swipeTime = Time.time - m_startTime;
        float swipeSpeed = swipeDistance / swipeTime;

        if (swipeAngle < 0)
            swipeAngle *= -1;

        if ((swipeDistance >= m_minSwipeDistance) && (swipeAngle >= m_minSwipeAngle) && (swipeSpeed >= m_minSwipeSpeed))
        {
            // Moving right requests the page to the left, and moving left requests the page to the
            // right.
            if (m_startPosition.x < currentSwipe.x)
            {
                if (m_swipeController.IsSwipeAvailable)
                    m_swipeController.OnPageLeft();
            }
            else
            {
                if (m_swipeController.IsSwipeAvailable)
                    m_swipeController.OnPageRight();
            }

            // Ending the drag here stops further checks until a new press begins.
            m_dragging = false;
            m_dragSucceeded = true;
            m_mouseDown = false;
        }
    }

    private bool TouchBegan()
    {
        bool touchBegan = false;

        if (Input.touchSupported)
        {
            touchBegan = (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began);
        }
        else
        {
            // m_mouseDown blocks a new start while a previous mouse drag is still held.
            touchBegan = (m_mouseDown == false && Input.GetMouseButtonDown(0));
        }

        return touchBegan;
    }

    private Vector2 GetTouchPos()
    {
        Vector2 pos = Vector2.zero;

        if (Input.touchSupported && Input.touchCount > 0)
            pos = Input.GetTouch(0).position;
        else
            pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        return pos;
    }
}
