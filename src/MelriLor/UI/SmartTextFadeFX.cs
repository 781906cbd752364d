using UnityEngine;

namespace MelriLor.UI
{
    /// <summary>
    /// Reveals a SmartText character by character: characters before FadeOffset are shown, the
    /// next m_fadeLength ones ramp down to hidden.
    /// </summary>
    [RequireComponent(typeof(SmartText))]
    public class SmartTextFadeFX : MonoBehaviour
    {
        [SerializeField] private float m_fadeLength = 3f;

        private SmartText m_text;

        public float FadeOffset { get; set; }

        /// <summary>
        /// The offset at which the last character is fully shown.
        /// </summary>
        public float FullyVisibleOffset
        {
            get { return Text.cachedSmartTextGenerator.CharacterCount + m_fadeLength; }
        }

        private SmartText Text
        {
            get { return m_text != null ? m_text : (m_text = GetComponent<SmartText>()); }
        }

        public void Refresh()
        {
            var glyphs = Text.cachedSmartTextGenerator.Glyphs;
            float alpha = Text.color.a;
            for (int i = 0; i < glyphs.Count; ++i)
            {
                SmartTextGenerator.Glyph glyph = glyphs[i];
                glyph.Color.a = alpha * Mathf.Clamp01((FadeOffset - i) / m_fadeLength);
                glyphs[i] = glyph;
            }
        }
    }
}
