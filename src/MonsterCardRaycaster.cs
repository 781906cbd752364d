using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Canvas))]
public class MonsterCardRaycaster : BaseRaycaster
{
    //--------------------------------------------------------------------------
    // Inspector Properties

    // Directly placed on the Canvas/BaseRaycaster in the pipeline, because
    //  it has to run before EventSystem default RaycastAll to have an effect.
    [SerializeField]
    RectTransform m_cardButton;

    [SerializeField]
    RectTransform m_attackButton;

    [SerializeField]
    RectTransform m_castButton;

    [SerializeField]
    RectTransform m_reviveButton;

    [SerializeField]
    Canvas m_canvas;

    /////////////////////////////////////////////////////////////////////

    Camera m_camera;

    /// <summary>
    /// Used by the EventSystem to convert screen positions for the results this module reports.
    /// </summary>
    public override Camera eventCamera {
        get { return m_camera; }
    }

    /// <summary>
    /// Gives this raycaster's results sort priority over modules reporting a lower value.
    /// </summary>
    public override int sortOrderPriority {
        get { return 1; }
    }

    /////////////////////////////////////////////////////////////////////

    protected override void Awake()
    {
        // Falls back to the main camera when the canvas has no world camera set.
        m_camera = (m_canvas.worldCamera ? m_canvas.worldCamera : Camera.main);
    }

    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        // Each button is tested on its own, so overlapping buttons can all appear in the results.
        RaycastCheck(m_cardButton, eventData, resultAppendList);
        RaycastCheck(m_castButton, eventData, resultAppendList);
        RaycastCheck(m_attackButton, eventData, resultAppendList);
        RaycastCheck(m_reviveButton, eventData, resultAppendList);
    }

    private void RaycastCheck(RectTransform transform, PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        // activeInHierarchy is checked, so a button whose parent is inactive is not hit.
        if (!transform || !transform.gameObject.activeInHierarchy) { return; }

        if (RectTransformUtility.RectangleContainsScreenPoint(transform, eventData.position, m_camera))
        {
            // EventSystem uses RaycastResult distance for sorting raycast results, but just this RectTransform rect
            //  containment overlap was not enough to prioritize the card buttons reliably over the battle field.
            //  Projecting the Canvas' Z offset for all RaycastResults would not help either, because the raycasts
            //  are in screen-space.
            // 
            // So the result is built up the hard way, following the notes on RectTransformUtility in:
            //  https://blogs.unity3d.com/2015/05/20/performancetips-unity-performance-optimization-tips-and-tricks/
            //    "public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint,
            //      Camera cam, out Vector3 worldPoint) // This one's 38 lines long... an [not the native one!]
            //      ... Wasteful. We just need a point projected on the z plane... ".
            // 
            // No determinant divide-by-zero safety is added, because that would mean the transform
            //  is not rendering, in which case we might as well not raycast against it either.

            Ray cameraRay = m_camera.ScreenPointToRay(eventData.position);

            // Ray–plane intersection: the distance along the camera ray to the button's plane. For
            // example, with the plane 10 units ahead along the view direction and a ray leaning 60
            // degrees off the plane normal, the result is 10 / 0.5 = 20.
            float distance = Vector3.Dot(transform.forward, transform.position - cameraRay.origin)
                / Vector3.Dot(transform.forward, cameraRay.direction);

            RaycastResult result = new RaycastResult
            {
                gameObject      = transform.gameObject,
                module          = this,
                distance        = distance,
                screenPosition  = eventData.position,
                index           = resultAppendList.Count,
                sortingLayer    = m_canvas.sortingLayerID,
                sortingOrder    = m_canvas.sortingOrder
            };

            resultAppendList.Add(result);
        }
    }
}
