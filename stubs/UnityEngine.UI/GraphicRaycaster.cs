// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI): hits the canvas's raycast-target graphics whose rect holds the pointer, topmost first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		Canvas m_Canvas;

		Canvas canvas
		{
			get { return m_Canvas != null ? m_Canvas : (m_Canvas = GetComponent<Canvas>()); }
		}

		public override Camera eventCamera
		{
			get
			{
				if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
				{
					return null;
				}
				// A ScreenSpaceCamera canvas without a worldCamera gets Camera.main here, while
				// Unity returns null for it and falls back to Camera.main only for WorldSpace.
				return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
			}
		}

		public override int sortOrderPriority
		{
			get { return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority; }
		}

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			if (canvas == null)
			{
				return;
			}
			Camera cam = eventCamera;
			Graphic[] graphics = canvas.GetComponentsInChildren<Graphic>();
			for (int i = graphics.Length - 1; i >= 0; i--)
			{
				Graphic graphic = graphics[i];
				if (!graphic.raycastTarget || !graphic.IsActive() || !RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, cam))
				{
					continue;
				}
				resultAppendList.Add(new RaycastResult
				{
					gameObject = graphic.gameObject,
					module = this,
					distance = cam == null ? 0f : (cam.transform.position - graphic.transform.position).magnitude,
					screenPosition = eventData.position,
					index = resultAppendList.Count,
					depth = graphic.depth,
					sortingLayer = canvas.sortingLayerID,
					sortingOrder = canvas.sortingOrder
				});
			}
		}
	}
}
