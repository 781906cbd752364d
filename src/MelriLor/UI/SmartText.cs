/*
 * Keeps the tagged text and font settings and marks the layout dirty when the text changes. It
 * rebuilds the layout through SmartTextGenerator in LateUpdate or when the generator is read, then
 * refreshes any SmartTextFadeFX on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MelriLor.UI
{
    /// <summary>
    /// A text graphic that understands the SmartTextParser tags: &lt;b&gt;, &lt;i&gt;, &lt;s=scale&gt;,
    /// &lt;c=colour&gt;, &lt;img=name/&gt;, &lt;lt/&gt; and &lt;gt/&gt;.
    /// </summary>
    public class SmartText : MaskableGraphic
    {
        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private Font m_font;
        [SerializeField] private int m_fontSize = 14;

        private SmartTextGenerator m_generator;
        private bool m_dirty = true;

        public string text
        {
            get { return m_text; }
            set
            {
                // Null is stored as empty, and setting the same text does not mark the layout
                // dirty.
                if (m_text == (value ?? string.Empty))
                    return;
                m_text = value ?? string.Empty;
                SetVerticesDirty();
            }
        }

        /// <summary>
        /// Laid out for the current text when read.
        /// </summary>
        public SmartTextGenerator cachedSmartTextGenerator
        {
            get
            {
                if (m_generator == null)
                    m_generator = new SmartTextGenerator();
                if (m_dirty)
                    Rebuild();
                return m_generator;
            }
        }

        public override void SetVerticesDirty()
        {
            // Only flags the change; the layout is rebuilt in LateUpdate or on the next read of
            // the generator.
            m_dirty = true;
        }

        protected virtual void LateUpdate()
        {
            if (m_dirty)
                Rebuild();
        }

        private void Rebuild()
        {
            // Cleared first because the next steps read cachedSmartTextGenerator, whose getter
            // would otherwise call Rebuild again.
            m_dirty = false;
            var settings = new TextGenerationSettings { font = m_font, fontSize = m_fontSize, richText = true };
            cachedSmartTextGenerator.Populate(m_text, settings, this);

            var fadeFX = GetComponent<SmartTextFadeFX>();
            // Refreshed after each layout so the fade is applied to the new glyphs.
            if (fadeFX != null)
                fadeFX.Refresh();
        }
    }
}
