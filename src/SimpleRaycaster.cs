/*
 * Raycasts pointer input against only the Graphics listed in m_graphics, not every graphic on the
 * canvas, and uses the WindowManager camera. A graphic becomes a hit when it is drawn, is a
 * raycast target and is under the pointer. The distance comes from where the pointer ray meets the
 * graphic's plane, and each hit also carries the owning canvas's sorting layer and order. The
 * priority properties let the EventSystem rank this raycaster against others.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class SimpleRaycaster : BaseRaycaster
{
    #region Inspector

    [SerializeField]
    private bool m_overrideSortingOrderPriority = false;
    [SerializeField]
    private int m_sortingOrderPriority;

    [SerializeField]
    private bool m_overrideRenderOrderPriority = false;
    [SerializeField]
    private int m_renderOrderPriority;

    [SerializeField]
    private List<Graphic> m_graphics = new List<Graphic>();

    #endregion

    private Canvas m_Canvas;

    #region Properties

    /// <summary>
    /// An inspector override wins. Otherwise an overlay canvas reports its sortingOrder, and other
    /// render modes defer to BaseRaycaster.
    /// </summary>
    public override int sortOrderPriority
    {
        get
        {
            // We need to return the sorting order here as distance will all be 0 for overlay.
            if (m_overrideSortingOrderPriority)
                return m_sortingOrderPriority;
            else if (Canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                return Canvas.sortingOrder;
            else
                return base.sortOrderPriority;
        }
    }

    public override int renderOrderPriority
    {
        get
        {
            // We need to return the sorting order here as distance will all be 0 for overlay.
            if (m_overrideRenderOrderPriority)
                return m_renderOrderPriority;
            else if (Canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                return Canvas.renderOrder;
            else
                return base.renderOrderPriority;
        }
    }

    /// <summary>
    /// Looks up the Canvas on this GameObject on first use and caches it.
    /// </summary>
    private Canvas Canvas
    {
        get
        {
            if (m_Canvas != null)
                return m_Canvas;

            m_Canvas = GetComponent<Canvas>();
            return m_Canvas;
        }
    }

    public override Camera eventCamera
    {
        get
        {
            return SceneSingleton<WindowManager>.Instance.Camera;
        }
    }

    #endregion

    /// <summary>
    /// Graphics can be added at runtime. Duplicates are not filtered, so a graphic added twice
    /// yields two hits.
    /// </summary>
    public void AddGraphic(Graphic graphic)
    {
        m_graphics.Add(graphic);
    }

    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        if (m_graphics == null)
            return;

        Camera eventCamera = SceneSingleton<WindowManager>.Instance.Camera;

        var ray = eventCamera.ScreenPointToRay(eventData.position);

        for (int i = 0; i < m_graphics.Count; ++i)
        {
            var graphic = m_graphics[i];

            // depth is -1 for a graphic the canvas has not drawn, so hidden graphics are skipped.
            if (graphic.depth == -1 || !graphic.raycastTarget)
                continue;

            if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, eventCamera))
                continue;

            Transform t = graphic.transform;
            Vector3 transNormal = t.forward;
            // This is the distance along the ray to the plane through the graphic's position with
            // normal t.forward. For example, a graphic 10 units straight ahead of a camera that
            // looks along the graphic's forward axis gives 10.
            float dist = Vector3.Dot(transNormal, t.position - ray.origin) / Vector3.Dot(transNormal, ray.direction);
            // A negative distance means the plane is behind the ray origin.
            if (dist < 0f)
                continue;

            var go = graphic.gameObject;
            // index is the list count before adding, so results keep their insertion order.
            RaycastResult rayCast = new RaycastResult()
            {
                gameObject = go,
                module = this,
                distance = dist,
                screenPosition = eventData.position,
                index = resultAppendList.Count,
                depth = graphic.depth,
                sortingLayer = Canvas.sortingLayerID,
                sortingOrder = Canvas.sortingOrder
            };
            resultAppendList.Add(rayCast);
        }
    }
}
