// Stand-in for TextMesh Pro's TMP_Text, TextMeshProUGUI, TMP_Asset and TMP_FontAsset (TMPro): the
// text components hold their text and settings; nothing is rendered. Preferred sizes are a rough,
// deterministic estimate (half the font size per character, 1.2 font sizes per line).
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset { }

    public abstract class TMP_Text : MaskableGraphic
    {
        protected string m_text = "";

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public TMP_FontAsset font;
        public virtual Material fontSharedMaterial { get; set; }
        public virtual Material fontMaterial { get { return fontSharedMaterial; } set { fontSharedMaterial = value; } }
        public float fontSize = 36f;
        public float fontSizeMin = 18f;
        public float fontSizeMax = 72f;
        public bool enableAutoSizing;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public Vector4 margin;
        public float characterSpacing;
        public float wordSpacing;
        public float lineSpacing;
        public int maxVisibleCharacters = 99999;
        public bool richText = true;

        public virtual float preferredWidth { get { return GetPreferredValues(m_text, 0f, 0f).x; } }
        public virtual float preferredHeight
        {
            get
            {
                float width = enableWordWrapping ? rectTransform.rect.width : 0f;
                return GetPreferredValues(m_text, width, 0f).y;
            }
        }
        public virtual float minWidth { get { return 0f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float flexibleWidth { get { return -1f; } }
        public virtual float flexibleHeight { get { return -1f; } }
        public virtual int layoutPriority { get { return 0; } }

        /// <summary>Estimated size of text; a width above zero wraps longer lines onto more lines.</summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            string plain = richText ? Regex.Replace(text ?? "", "<[^>]*>", "") : (text ?? "");
            float charWidth = fontSize * 0.5f + characterSpacing * fontSize * 0.01f;
            float lineHeight = fontSize * (1.2f + lineSpacing * 0.01f);
            float inner = width - margin.x - margin.z;
            float widest = 0f;
            int lines = 0;
            foreach (string line in plain.Split('\n'))
            {
                float w = line.Length * charWidth;
                int count = 1;
                if (inner > 0f && w > inner)
                {
                    count = (int)Math.Ceiling(w / inner);
                    w = inner;
                }
                widest = Mathf.Max(widest, w);
                lines += count;
            }
            return new Vector2(widest + margin.x + margin.z, lines * lineHeight + margin.y + margin.w);
        }
    }

    public class TextMeshProUGUI : TMP_Text, ILayoutElement
    {
        /// <summary>The preferred values are estimated when read; nothing to calculate ahead.</summary>
        public void CalculateLayoutInputHorizontal() { }
        public void CalculateLayoutInputVertical() { }
    }
}
