// Stand-in for UnityEngine's Canvas, CanvasGroup and RectTransformUtility (plain: a canvas draws nothing and
// never raises preWillRenderCanvases; a group holds its alpha and flags, which Selectable.IsInteractable
// reads; a screen point maps into a rect as on a screen-space overlay canvas).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        public static event WillRenderCanvases preWillRenderCanvases;
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => m_BlocksRaycasts = value;
        }

        public bool ignoreParentGroups
        {
            get => m_IgnoreParentGroups;
            set => m_IgnoreParentGroups = value;
        }

        // Not called by the game; tests set it to block interaction below the group.
        internal bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The screen point in the rect's local space. An overlay canvas lies in screen space, so the point is
        /// the rect's world-space input; a camera is not projected through (cameras here render nothing).
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }
    }
}
