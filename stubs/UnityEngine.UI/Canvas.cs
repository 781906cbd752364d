// Stand-in for UnityEngine.Canvas and CanvasGroup (Unity UI): they keep the values set on them; nothing is drawn.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }

		public Camera worldCamera { get; set; }

		public float planeDistance { get; set; } = 100f;

		public float scaleFactor { get; set; } = 1f;

		public int sortingOrder { get; set; }

		public int sortingLayerID { get; set; }

		public string sortingLayerName { get; set; } = "Default";

		public int renderOrder
		{
			get { return 0; }
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;

		public bool blocksRaycasts { get; set; } = true;
	}
}
