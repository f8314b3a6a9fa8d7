// Stand-in for Unity's TextGenerator and its settings (UnityEngine): lays text out in lines with a fixed per-character
// width of half the font size (words wrapped at the extents when asked); no glyphs or vertices.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HorizontalWrapMode { Wrap, Overflow }

    public enum VerticalWrapMode { Truncate, Overflow }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public bool updateBounds;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public Vector2 generationExtents;
        public TextAnchor textAnchor;
        public Color color;
    }

    public sealed class TextGenerator
    {
        readonly List<UILineInfo> lines = new List<UILineInfo>();
        Rect extents;

        public Rect rectExtents { get { return extents; } }
        public int lineCount { get { return lines.Count; } }

        public UILineInfo[] GetLinesArray() { return lines.ToArray(); }

        /// <summary>
        /// richText, scaleFactor, textAnchor, color and verticalOverflow are ignored here, so
        /// rich-text tags count as characters and Truncate keeps lines past the height, while Unity
        /// applies each of them.
        /// </summary>
        public bool Populate(string str, TextGenerationSettings settings)
        {
            lines.Clear();
            str = str ?? "";
            int fontSize = settings.fontSize > 0 || settings.font == null ? settings.fontSize : settings.font.fontSize;
            float charWidth = fontSize * 0.5f;
            float lineHeight = fontSize * settings.lineSpacing * 1.2f;
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0f && charWidth > 0f;
            int maxChars = wrap ? Mathf.Max(1, Mathf.FloorToInt(settings.generationExtents.x / charWidth)) : int.MaxValue;
            float widest = 0f;
            int paragraphStart = 0;
            foreach (string paragraph in str.Split('\n'))
            {
                int pos = 0, end = paragraph.Length;
                if (end > 0 && paragraph[end - 1] == '\r')
                    end--;
                do
                {
                    int count = end - pos;
                    int next = end;
                    if (count > maxChars)
                    {
                        int space = paragraph.LastIndexOf(' ', pos + maxChars, maxChars + 1);
                        if (space > pos)
                        {
                            count = space - pos;
                            next = space + 1;
                        }
                        else
                        {
                            count = maxChars;
                            next = pos + maxChars;
                        }
                    }
                    widest = Mathf.Max(widest, count * charWidth);
                    lines.Add(new UILineInfo { startCharIdx = paragraphStart + pos, height = Mathf.RoundToInt(lineHeight), topY = -lines.Count * lineHeight });
                    pos = next;
                }
                while (pos < end);
                paragraphStart += paragraph.Length + 1;
            }
            float height = lines.Count * lineHeight;
            // The rectangle always starts at x 0 and hangs below y 0 whatever the anchor or
            // extents, while Unity places it by textAnchor within generationExtents.
            extents = new Rect(0f, -height, widest, height);
            return true;
        }
    }
}
