// Stand-in for UnityEngine.Camera (Unity engine): keeps its settings and maps points between world, viewport and
// screen with plain projection maths; renders nothing.
using System.Linq;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				Camera[] cameras = FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
				return cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
			}
		}

		public float fieldOfView { get; set; } = 60f;

		public float orthographicSize { get; set; } = 5f;

		public bool orthographic { get; set; }

		public RenderTexture targetTexture { get; set; }

		/// <summary>
		/// Taken from the screen even when targetTexture is set; Unity uses the camera's own pixel
		/// rect or render target.
		/// </summary>
		float aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}

		float halfHeight(float depth)
		{
			return orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public void Render()
		{
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = halfHeight(local.z);
			if (h == 0f)
			{
				return new Vector3(0.5f, 0.5f, local.z);
			}
			return new Vector3(0.5f + 0.5f * local.x / (h * aspect), 0.5f + 0.5f * local.y / h, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float x = position.x / Screen.width * 2f - 1f;
			float y = position.y / Screen.height * 2f - 1f;
			if (orthographic)
			{
				Vector3 origin = transform.position + transform.rotation * new Vector3(x * orthographicSize * aspect, y * orthographicSize, 0f);
				return new Ray(origin, transform.forward);
			}
			float h = halfHeight(1f);
			return new Ray(transform.position, transform.rotation * new Vector3(x * h * aspect, y * h, 1f));
		}
	}
}
