// Stand-in for UnityEngine.Sprites.DataUtility (Unity engine): a sprite's UV rectangles, taken as the whole texture.
namespace UnityEngine.Sprites
{
	public static class DataUtility
	{
		public static Vector4 GetInnerUV(Sprite sprite)
		{
			return new Vector4(0f, 0f, 1f, 1f);
		}

		public static Vector4 GetOuterUV(Sprite sprite)
		{
			return new Vector4(0f, 0f, 1f, 1f);
		}
	}
}
