// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic and Image (plain holders: colour, material, raycast
// target, sprite and fill settings; nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_defaultMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        /// <summary>
        /// The material used when none is set: a blank placeholder, shared as Unity's default UI material is.
        /// </summary>
        internal static Material DefaultMaterial
        {
            get
            {
                if (s_defaultMaterial == null)
                {
                    s_defaultMaterial = new Material { name = "Default UI Material" };
                }

                return s_defaultMaterial;
            }
        }

        public virtual Color color
        {
            get => m_Color;
            // Unity's Graphic also marks its vertices dirty for a redraw when the colour changes,
            // but this stub only stores it.
            set => m_Color = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            // Unity's setter also adds the graphic to or removes it from the raycast registry, but
            // this stub only stores the flag.
            set => m_RaycastTarget = value;
        }

        public virtual Material material
        {
            get => m_Material != null ? m_Material : DefaultMaterial;
            set => m_Material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Type type
        {
            get => m_Type;
            set => m_Type = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public bool fillClockwise
        {
            get => m_FillClockwise;
            set => m_FillClockwise = value;
        }

        public int fillOrigin
        {
            get => m_FillOrigin;
            set => m_FillOrigin = value;
        }
    }
}
