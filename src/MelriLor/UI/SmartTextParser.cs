/*
 * Scans rich text for the tags b, i, s, c, img, lt and gt and records each tag's mode and
 * positions in a caller-supplied list. ParseTag walks from one '<' to the next and keeps only
 * recognised names. Parse then checks that the opening and closing tags nest properly. When
 * nesting fails or a tag stays open, the whole result is emptied. The tag being built and the
 * nesting stack are static fields, so a parse relies on them not being touched by another parse at
 * the same time.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MelriLor.UI
{
    public static class SmartTextParser
    {
        public enum TagType
        {
            Bold,
            Italic,
            Scale,
            Color,
            Image,
            LessThan,
            GreaterThan
        }

        public enum TagMode
        {
            Opening,
            Closing,
            SelfClosing
        }

        public struct Tag
        {
            public TagType Type;
            public TagMode Mode;

            public int TagStart;        // position of '<'
            public int AttributeStart;  // where '=' is exist 
            public int ContentStart;    // where content start, must be right after '>'
            
            public override string ToString()
            {
                return string.Format("[Tag type={0} mode={1} tagStart={2} attributeStart={3} contentStart={4}]", (object)Type, (object)Mode, (object)TagStart, (object)AttributeStart, (object)ContentStart);
            }
        }

        /// <summary>
        /// Each entry is indexed by the TagType value, so this array must keep the enum's order.
        /// </summary>
        private static readonly string[] TagString = 
        { 
            "b"
            , "i"
            , "s"
            , "c"
            , "img"
            , "lt"
            , "gt"
        };

        /// <summary>
        /// A tag name or attribute value ends at the first of these characters.
        /// </summary>
        public static readonly char[] Delimiter = 
        { 
            ' '
            , '/'
            , '>'
            , '='
            , '\n'
            , '\r'
            , '\t'
        };

        private static Stack<TagType> s_tagNestingStackCache = new Stack<TagType>();
        private static Tag s_tagCache;

        /// <summary>
        /// Returns the text after '=' up to the next delimiter. For "&lt;img=gold/&gt;" with start
        /// on '=' it returns "gold". It returns empty when start is not on '='.
        /// </summary>
        public static string GetAttributeValue(string text, int start)
        {
            if (text[start] != '=')
                return string.Empty;

            int i = start + 1;
            int j = text.IndexOfAny(Delimiter, i);
            return text.Substring(i, j - i);
        }

        private static bool SubStrMatch(string text, int offset, int length, string comparer)
        {
            // Comparing the length first means "b" does not match a longer name such as "bold",
            // which only shares its first letter.
            return length == comparer.Length && string.Compare(text, offset, comparer, 0, length) == 0;
        }

        private static bool ProcessStyleTag(TagType tagType, string text, int start, int count, TagMode mode, int tagStart, int contentStart)
        {
            if (!SubStrMatch(text, start, count, TagString[(int)tagType]))
                return false;

            s_tagCache.Type = tagType;
            s_tagCache.Mode = mode;
            s_tagCache.TagStart = tagStart;
            // This points just past the tag name, which is where '=' sits for "<c=red>" and where
            // '>' sits for "<b>". GetAttributeValue expects that position.
            s_tagCache.AttributeStart = start + TagString[(int)tagType].Length;
            s_tagCache.ContentStart = contentStart;
            
            return true;
        }

        private static bool ParseTag(string text, ref int curr, List<Tag> result)
        {
            int tagStart = text.IndexOf('<', curr);
            if (tagStart == -1)
                return false;
            // contentStart holds the position of '<' and is passed on as the Tag's TagStart.
            // tagClose, one past '>', becomes its ContentStart.
            int contentStart = tagStart;

            ++tagStart;
            int tagClose = text.IndexOf('>', tagStart);
            if (tagClose == -1)
                return false;

            TagMode mode = TagMode.Opening;
            // A '/' just before '>' makes the tag self-closing. A '/' just after '<' makes it a
            // closing tag, and that '/' is skipped so the name starts after it.
            if (text[tagClose-1] == '/')
            {
                mode = TagMode.SelfClosing;
            }
            else if (text[tagStart] == '/')
            {
                mode = TagMode.Closing;
                ++tagStart;
            }
            ++tagClose;

            // The name runs up to the first delimiter. For "<c=red>" the name starts at 'c', '='
            // follows it, and the length is 1.
            int tagCloseDelimiter = text.IndexOfAny(Delimiter, tagStart);
            int delimiterLength = tagCloseDelimiter - tagStart;

            // b, i, s and c match in any mode, while img, lt and gt only match when self-closing.
            // If nothing matches, the tag is ignored.
            if (!ProcessStyleTag(TagType.Bold, text, tagStart, delimiterLength, mode, contentStart, tagClose)
                && !ProcessStyleTag(TagType.Italic, text, tagStart, delimiterLength, mode, contentStart, tagClose)
                && !ProcessStyleTag(TagType.Scale, text, tagStart, delimiterLength, mode, contentStart, tagClose)
                && !ProcessStyleTag(TagType.Color, text, tagStart, delimiterLength, mode, contentStart, tagClose)
                && ((mode != TagMode.SelfClosing) 
                    || (!ProcessStyleTag(TagType.Image, text, tagStart, delimiterLength, mode, contentStart, tagClose)
                    && !ProcessStyleTag(TagType.LessThan, text, tagStart, delimiterLength, mode, contentStart, tagClose)
                    && !ProcessStyleTag(TagType.GreaterThan, text, tagStart, delimiterLength, mode, contentStart, tagClose)
                        )
                    )
                )
            {
                // For an unknown tag the scan resumes just after '<' (or '</') and nothing is
                // recorded, so a later '<' inside that span is still examined.
                curr = tagStart;
                return true;
            }

            // Tag is a struct, so the list receives a copy of the shared cache entry.
            result.Add(s_tagCache);

            curr = tagClose;
            return true;
        }

        public static void Parse(string text, List<Tag> result)
        {
            result.Clear();

            int fieldCount = text.Length;
            int curr = 0;
            while (curr < fieldCount)
            {
                // The loop stops once no '<', or no '>' after it, remains.
                if (!ParseTag(text, ref curr, result))
                    break;
            }

            int count = result.Count;
            if (count == 0)
                return;
            
            s_tagNestingStackCache.Clear();
            // Opening tags push their type and self-closing tags are skipped. A closing tag must
            // pop the same type. For "<b><i></b></i>" the first close pops i instead of b, so the
            // whole result is cleared.
            for (int i = 0; i < count; ++i)
            {
                Tag tag = result[i];
                if (tag.Mode == TagMode.Opening)
                {
                    s_tagNestingStackCache.Push(tag.Type);
                    continue;
                }

                if (tag.Mode == TagMode.Closing && 
                    (s_tagNestingStackCache.Count == 0 || s_tagNestingStackCache.Pop() != tag.Type ) )
                {
                    result.Clear();
                    return;
                }
            }

            if (s_tagNestingStackCache.Count > 0) // some tag is not closed
            {
                result.Clear();
            }
        }

    }
}
