// Stand-in for HighlightPlus's HighlightEffect and HighlightProfile (plain: the effect holds its highlighted
// flag, outline values, target and loaded profile; nothing is drawn).
using UnityEngine;

namespace HighlightPlus
{
    public class HighlightEffect : MonoBehaviour
    {
        [SerializeField] private bool _highlighted;

        public float outline = 1f;
        public float outlineWidth = 0.45f;
        public Transform target;
        public HighlightProfile profile;

        public bool highlighted
        {
            get => _highlighted;
            set => _highlighted = value;
        }

        public void SetTarget(Transform transform) => target = transform;

        public void ProfileLoad(HighlightProfile fromProfile) => profile = fromProfile;

        public void Refresh(bool discardCachedMeshes = false)
        {
        }

        public void UpdateMaterialProperties()
        {
        }

        public void HitFX()
        {
        }
    }

    public class HighlightProfile : ScriptableObject
    {
    }
}
