// Stand-in for ChocDino UIFX's filter components (plain: a filter holds its colours; nothing is drawn).
using UnityEngine;
using UnityEngine.EventSystems;

namespace ChocDino.UIFX
{
    public abstract class FilterBase : UIBehaviour
    {
    }

    public class OutlineFilter : FilterBase
    {
        [SerializeField] private Color _color = Color.black;

        public Color Color
        {
            get => _color;
            set => _color = value;
        }
    }

    public class FillColorFilter : FilterBase
    {
        [SerializeField] private Color _colorB = Color.white;

        public Color ColorB
        {
            get => _colorB;
            set => _colorB = value;
        }
    }
}
