// Stand-in for UnityEngine.EventSystems.BaseEventData, PointerEventData and RaycastResult (Unity UI): plain event records.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public bool used { get; private set; }

		public virtual void Use()
		{
			used = true;
		}

		public virtual void Reset()
		{
			used = false;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public GameObject pointerEnter { get; set; }

		public GameObject pointerPress { get; set; }

		public GameObject pointerDrag { get; set; }

		public RaycastResult pointerCurrentRaycast { get; set; }

		public RaycastResult pointerPressRaycast { get; set; }

		public int pointerId { get; set; }

		public Vector2 position { get; set; }

		public Vector2 delta { get; set; }

		public Vector2 pressPosition { get; set; }

		public int clickCount { get; set; }

		public bool dragging { get; set; }

		public InputButton button { get; set; }

		public Camera enterEventCamera
		{
			get { return pointerCurrentRaycast.module == null ? null : pointerCurrentRaycast.module.eventCamera; }
		}

		public Camera pressEventCamera
		{
			get { return pointerPressRaycast.module == null ? null : pointerPressRaycast.module.eventCamera; }
		}
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }

		public BaseRaycaster module;

		public float distance;

		public float index;

		public int depth;

		public int sortingLayer;

		public int sortingOrder;

		public Vector3 worldPosition;

		public Vector3 worldNormal;

		public Vector2 screenPosition;

		public bool isValid
		{
			// Unity's RaycastResult is valid when both module and gameObject are non-null; this
			// stub instead needs an active module and never checks gameObject.
			get { return module != null && module.IsActive(); }
		}

		public void Clear()
		{
			this = default(RaycastResult);
		}
	}
}
