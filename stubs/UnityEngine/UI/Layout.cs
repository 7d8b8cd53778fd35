// Stand-in for UnityEngine.UI's layout groups, LayoutRebuilder and LayoutUtility (plain: no layout is
// computed; a rect's preferred size is its current size).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect) => rect.rect.width;

        public static float GetPreferredHeight(RectTransform rect) => rect.rect.height;
    }
}
