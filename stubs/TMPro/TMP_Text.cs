// Stand-in for TextMesh Pro's TMP_Text, TextMeshProUGUI, TMP_Asset and TMP_FontAsset (TMPro): the
// text components hold their text and settings; nothing is rendered.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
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
        public float fontSize = 36f;
        public float fontSizeMin = 18f;
        public float fontSizeMax = 72f;
        public bool enableAutoSizing;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping = true;
        /// <summary>
        /// Defaults to 0, which this stub's enum leaves unnamed; in TextMesh Pro 0 is Overflow.
        /// </summary>
        public TextOverflowModes overflowMode;
        public Vector4 margin;
        public float characterSpacing;
        public float wordSpacing;
        public float lineSpacing;
        public int maxVisibleCharacters = 99999;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
