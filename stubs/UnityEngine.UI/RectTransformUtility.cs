// Stand-in for UnityEngine.RectTransformUtility (Unity UI): screen points projected onto a rect's plane with plain math.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
		{
			if (cam != null)
			{
				return cam.ScreenPointToRay(screenPos);
			}
			Vector3 pos = screenPos;
			pos.z -= 100f;
			return new Ray(pos, Vector3.forward);
		}

		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector2.zero;
			Ray ray = ScreenPointToRay(cam, screenPoint);
			Vector3 normal = rect.rotation * Vector3.back;
			float along = Vector3.Dot(normal, ray.direction);
			if (Mathf.Approximately(along, 0f))
			{
				return false;
			}
			float enter = Vector3.Dot(normal, rect.position - ray.origin) / along;
			if (enter <= 0f)
			{
				return false;
			}
			worldPoint = ray.GetPoint(enter);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector3 worldPoint;
			return ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out worldPoint)
				&& rect.rect.Contains(rect.InverseTransformPoint(worldPoint));
		}
	}
}
