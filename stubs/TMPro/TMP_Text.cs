// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TextMeshPro (plain holders: text, colour and the
// font materials; nothing is laid out or drawn).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected Material m_sharedMaterial;

        // The per-text copy of the font material, made on first use.
        private Material _fontMaterial;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        public virtual Material fontSharedMaterial
        {
            get => m_sharedMaterial != null ? m_sharedMaterial : DefaultMaterial;
            set => m_sharedMaterial = value;
        }

        /// <summary>
        /// As in TextMeshPro, reading it makes an instance of the shared material on first use, and that
        /// instance becomes the text's shared material too.
        /// </summary>
        public virtual Material fontMaterial
        {
            get
            {
                if (_fontMaterial == null)
                {
                    Material shared = fontSharedMaterial;
                    _fontMaterial = new Material(shared) { name = shared.name + " (Instance)" };
                    m_sharedMaterial = _fontMaterial;
                }

                return _fontMaterial;
            }
            set
            {
                _fontMaterial = value;
                m_sharedMaterial = value;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
