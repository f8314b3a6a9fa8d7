// Stand-in for Unity's UI Graphic, Image and Text (UnityEngine.UI): colour, sprite and text settings are kept; nothing is drawn.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;

        /// <summary>
        /// Only stores the colour; Unity also marks the graphic for redrawing.
        /// </summary>
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] FontStyle m_FontStyle;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] float m_LineSpacing = 1f;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
    }
}
