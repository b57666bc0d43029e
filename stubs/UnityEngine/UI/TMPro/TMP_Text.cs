// Stand-in for TextMesh Pro: TMP_Text and TextMeshProUGUI keep their text and settings; sizes are estimated from the text.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right }

    [System.Flags]
    public enum FontStyles { Normal = 0, Strikethrough = 1 }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] FontStyles m_fontStyle;
        [SerializeField] TextAlignmentOptions m_textAlignment;
        [SerializeField] bool m_isRichText = true;
        [SerializeField] Vector4 m_margin;
        [SerializeField] TMP_SpriteAsset m_spriteAsset;

        public virtual string text { get => m_text; set { m_text = value; SetAllDirty(); } }
        public void SetText(string sourceText) => text = sourceText;
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        public Vector4 margin { get => m_margin; set => m_margin = value; }
        public TMP_SpriteAsset spriteAsset { get => m_spriteAsset; set => m_spriteAsset = value; }

        /// <summary>
        /// Width comes from the rough Measure below plus the left and right margins, whereas
        /// TextMesh Pro measures the laid-out glyphs of its font asset.
        /// </summary>
        public float preferredWidth => Measure().x + m_margin.x + m_margin.z;
        public float preferredHeight => Measure().y + m_margin.y + m_margin.w;
        public Bounds textBounds { get { Vector2 size = Measure(); return new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0f)); } }

        // A rough measure: each character half the font size wide, each line 1.2 font sizes high, lines wrapped at the rect's width.
        Vector2 Measure()
        {
            string shown = m_text ?? string.Empty;
            // Anything shaped like a tag is removed, whereas TextMesh Pro removes only tags it
            // recognizes and shows any others as text.
            if (m_isRichText) shown = Regex.Replace(shown, "<[^>]*>", string.Empty);
            if (shown.Length == 0) return Vector2.zero;
            float charWidth = m_fontSize * 0.5f, width = 0f;
            float wrapWidth = rectTransform != null ? rectTransform.rect.width - m_margin.x - m_margin.z : 0f;
            int lines = 0;
            foreach (string line in shown.Split('\n'))
            {
                float lineWidth = line.Length * charWidth;
                int rows = wrapWidth > 0f && lineWidth > wrapWidth ? Mathf.CeilToInt(lineWidth / wrapWidth) : 1;
                lines += rows;
                width = Mathf.Max(width, rows > 1 ? wrapWidth : lineWidth);
            }
            return new Vector2(width, lines * m_fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
