// Stand-in for UnityEngine.UI.Image (Unity UI): sprite and fill amount kept; nothing is drawn.
namespace UnityEngine.UI
{
	/// <summary>
	/// Keeps the sprite, an override sprite that falls back to it, and a fill amount clamped to
	/// 0–1.
	/// </summary>
	public class Image : MaskableGraphic
	{
		[SerializeField]
		Sprite m_Sprite;
		Sprite m_OverrideSprite;
		[SerializeField]
		float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				m_Sprite = value;
				SetAllDirty();
			}
		}

		public Sprite overrideSprite
		{
			get { return m_OverrideSprite == null ? m_Sprite : m_OverrideSprite; }
			set
			{
				m_OverrideSprite = value;
				SetAllDirty();
			}
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set
			{
				m_FillAmount = Mathf.Clamp01(value);
				SetVerticesDirty();
			}
		}
	}
}
