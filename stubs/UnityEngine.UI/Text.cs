// Stand-in for UnityEngine.UI.Text, UnityEngine.Font, TextGenerator and TextGenerationSettings (Unity UI): the text and its settings kept; no glyphs are laid out.
namespace UnityEngine
{
	public class Font : Object
	{
		public static Font CreateDynamicFontFromOSFont(string fontname, int size)
		{
			return new Font { name = fontname };
		}
	}

	public struct TextGenerationSettings
	{
		public Font font;
		public int fontSize;
		public bool richText;
	}

	public sealed class TextGenerator
	{
		string m_LastText;

		public int characterCount
		{
			get { return m_LastText == null ? 0 : m_LastText.Length + 1; }
		}

		public bool Populate(string str, TextGenerationSettings settings)
		{
			// Only the string is stored and the settings are ignored, while Unity's TextGenerator
			// lays out glyphs from them.
			m_LastText = str;
			return true;
		}

		public void Invalidate()
		{
			m_LastText = null;
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField]
		protected string m_Text = string.Empty;
		[SerializeField]
		Font m_Font;
		[SerializeField]
		int m_FontSize = 14;
		[SerializeField]
		bool m_RichText = true;
		TextGenerator m_TextCache;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				if (m_Text == (value ?? string.Empty))
				{
					return;
				}
				m_Text = value ?? string.Empty;
				SetVerticesDirty();
			}
		}

		public Font font
		{
			get { return m_Font; }
			set
			{
				m_Font = value;
				SetAllDirty();
			}
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set
			{
				m_FontSize = value;
				SetVerticesDirty();
			}
		}

		public bool supportRichText
		{
			get { return m_RichText; }
			set
			{
				m_RichText = value;
				SetVerticesDirty();
			}
		}

		public TextGenerator cachedTextGenerator
		{
			get { return m_TextCache ?? (m_TextCache = new TextGenerator()); }
		}
	}
}
