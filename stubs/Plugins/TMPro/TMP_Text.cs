// Stand-in for TextMesh Pro's TMP_Text (base of TextMeshProUGUI and TextMeshPro): keeps the text and its settings; draws nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text;
        [SerializeField] private float m_fontSize;
        [SerializeField] private float m_fontSizeMax;
        [SerializeField] private TextAlignmentOptions m_textAlignment;
        [SerializeField] private Material m_sharedMaterial;

        public string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public void SetText(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The alpha of the text's colour.
        /// </summary>
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public float fontSizeMax
        {
            get { return m_fontSizeMax; }
            set { m_fontSizeMax = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public Material fontSharedMaterial
        {
            get { return m_sharedMaterial; }
            set { m_sharedMaterial = value; }
        }

        /// <summary>
        /// Nothing is rendered, so the text's own material and the shared one are the same slot.
        /// </summary>
        public Material fontMaterial
        {
            get { return m_sharedMaterial; }
            set { m_sharedMaterial = value; }
        }
    }
}
