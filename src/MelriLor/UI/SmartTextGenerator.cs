/*
 * Converts tagged text into a flat list of Glyph values, one per visible character or image.
 * Populate returns early when the text and font size match the last call. Otherwise it walks the
 * parsed tags in order, copying the plain text between them under the style on top of a stack. An
 * opening tag pushes a changed copy of that style, and a closing tag pops it.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace MelriLor.UI
{
    /// <summary>
    /// Turns tagged text into one styled glyph per visible character; an inline image counts as one.
    /// </summary>
    public class SmartTextGenerator
    {
        /// <summary>
        /// A value type, so any copy taken from the style stack can be changed without touching the
        /// stored style; a non-null Image marks an image glyph.
        /// </summary>
        public struct Glyph
        {
            public char Character;
            public string Image;
            public bool Bold;
            public bool Italic;
            public float Scale;
            public Color Color;
        }

        private readonly List<Glyph> m_glyphs = new List<Glyph>();
        private readonly List<SmartTextParser.Tag> m_tags = new List<SmartTextParser.Tag>();
        private readonly Stack<Glyph> m_styles = new Stack<Glyph>();
        private string m_lastText;
        private int m_lastFontSize;

        public List<Glyph> Glyphs { get { return m_glyphs; } }

        public int CharacterCount { get { return m_glyphs.Count; } }

        /// <summary>
        /// The visible characters, images left out.
        /// </summary>
        public string Text
        {
            get
            {
                var builder = new System.Text.StringBuilder(m_glyphs.Count);
                for (int i = 0; i < m_glyphs.Count; ++i)
                {
                    if (m_glyphs[i].Image == null)
                        builder.Append(m_glyphs[i].Character);
                }
                return builder.ToString();
            }
        }

        public void Invalidate()
        {
            // Populate never stores null as text, since null input becomes empty, so the next
            // comparison fails and forces a rebuild.
            m_lastText = null;
        }

        /// <summary>
        /// Lays out text unless it and the settings are the same as last time. Glyphs start in the
        /// owner's colour, or white without one.
        /// </summary>
        public bool Populate(string text, TextGenerationSettings settings, SmartText owner)
        {
            text = text ?? string.Empty;
            // Only text and font size are compared, so a change to richText, other settings or the
            // owner's colour shows only after Invalidate.
            if (text == m_lastText && settings.fontSize == m_lastFontSize)
                return true;

            m_lastText = text;
            m_lastFontSize = settings.fontSize;
            m_glyphs.Clear();
            m_tags.Clear();
            // Without rich text no tags are found, so the whole string becomes glyphs in the base
            // style.
            if (settings.richText)
                SmartTextParser.Parse(text, m_tags);

            m_styles.Clear();
            m_styles.Push(new Glyph { Scale = 1f, Color = owner != null ? owner.color : Color.white });

            int curr = 0;
            for (int i = 0; i < m_tags.Count; ++i)
            {
                SmartTextParser.Tag tag = m_tags[i];
                AddCharacters(text, curr, tag.TagStart);
                // Text resumes at ContentStart: for "a<b>c" with a tag at TagStart 1 and
                // ContentStart 4, 'a' is added plain and 'c' later in bold.
                curr = tag.ContentStart;

                if (tag.Mode == SmartTextParser.TagMode.Closing)
                {
                    m_styles.Pop();
                    continue;
                }

                Glyph style = m_styles.Peek();
                string value = SmartTextParser.GetAttributeValue(text, tag.AttributeStart);
                switch (tag.Type)
                {
                    case SmartTextParser.TagType.Bold:
                        style.Bold = true;
                        break;
                    case SmartTextParser.TagType.Italic:
                        style.Italic = true;
                        break;
                    case SmartTextParser.TagType.Scale:
                        float scale;
                        // Invariant culture parses "1.5" the same on every locale; scales
                        // multiply, so 2 inside 1.5 gives 3, and a bad value leaves the scale
                        // unchanged.
                        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out scale))
                            style.Scale *= scale;
                        break;
                    case SmartTextParser.TagType.Color:
                        Color color;
                        // The second try accepts hex written without the leading '#', such as
                        // "ff0000"; if both fail, the inherited colour stays.
                        if (ColorUtility.TryParseHtmlString(value, out color) || ColorUtility.TryParseHtmlString("#" + value, out color))
                            style.Color = color;
                        break;
                    case SmartTextParser.TagType.Image:
                        style.Image = value;
                        m_glyphs.Add(style);
                        break;
                    case SmartTextParser.TagType.LessThan:
                        style.Character = '<';
                        m_glyphs.Add(style);
                        break;
                    case SmartTextParser.TagType.GreaterThan:
                        style.Character = '>';
                        m_glyphs.Add(style);
                        break;
                }

                // A tag in any mode other than Opening or Closing changes only the glyph it adds
                // itself, not later text.
                if (tag.Mode == SmartTextParser.TagMode.Opening)
                    m_styles.Push(style);
            }
            AddCharacters(text, curr, text.Length);
            return true;
        }

        private void AddCharacters(string text, int start, int end)
        {
            Glyph style = m_styles.Peek();
            for (int i = start; i < end; ++i)
            {
                style.Character = text[i];
                m_glyphs.Add(style);
            }
        }
    }
}
