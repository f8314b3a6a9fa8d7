// Stand-in for Unity's Font, FontStyle and CharacterInfo (UnityEngine): no glyphs; every character advances half the font size.
namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public struct CharacterInfo
    {
        public int index;
        public int advance;
        public int size;
        public FontStyle style;
    }

    public sealed class Font : Object
    {
        [SerializeField] int m_FontSize = 16;

        public int fontSize { get { return m_FontSize; } }

        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            int s = size > 0 ? size : m_FontSize;
            info = new CharacterInfo { index = ch, advance = Mathf.RoundToInt(s * 0.5f), size = size, style = style };
            return true;
        }
    }
}
