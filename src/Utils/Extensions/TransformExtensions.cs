using UnityEngine;

namespace Bralezo.Scripts.Utils.Extensions
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Moves the transform so that it sits directly after another sibling.
        /// </summary>
        /// <param name="item">The transform to set the sibling index on.</param>
        /// <param name="afterThis">The transform to set the sibling index after.</param>
        public static void MoveAfter(this Transform item, Transform afterThis)
        {
            // Example: with siblings A, B, C, MoveAfter(A, B) targets 2, which is adjusted to 1,
            // giving B, A, C.
            int insertIndex = afterThis.GetSiblingIndex() + 1;
            SafeSetSiblingIndex(item, insertIndex);
        }
        
        /// <summary>
        /// Moves the transform so that it sits directly before another sibling.
        /// </summary>
        /// <param name="item">The transform to set the sibling index on.</param>
        /// <param name="beforeThis">The transform to set the sibling index before.</param>
        public static void MoveBefore(this Transform item, Transform beforeThis)
        {
            // Example: MoveBefore(C, A) targets 0; C sits after A, so no adjustment is made,
            // giving C, A, B.
            int insertIndex = beforeThis.GetSiblingIndex();
            SafeSetSiblingIndex(item, insertIndex);
        }
        
        /// <summary>
        /// Sets the sibling index, decrementing the target index when the item currently sits before it,
        /// since removing the item from its old position shifts the following siblings down by one.
        /// </summary>
        private static void SafeSetSiblingIndex(Transform item, int targetIndex)
        {
            // Only an item currently before the target needs the shift, because its removal moves
            // the later siblings down by one.
            if (item.GetSiblingIndex() < targetIndex)
                targetIndex--;
            
            item.SetSiblingIndex(targetIndex);
        }
        
        public static void DestroyAllChildren(this Transform transform)
        {
            // Reverse order keeps the indices valid while DestroyImmediate removes children at
            // once.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                // Destroy is not allowed in edit mode, so the editor path uses DestroyImmediate.
                if (Application.isPlaying)
                {
                    Object.Destroy(transform.GetChild(i).gameObject);
                }
                else
                {
                    Object.DestroyImmediate(transform.GetChild(i).gameObject);
                }
            }
        }

        public static void DisableAllChildren(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }

        public static void DestroyAllChildrenExcept(this Transform transform, GameObject exclude)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                GameObject child = transform.GetChild(i).gameObject;
                // A null exclude matches no child, so every child is destroyed.
                if (child == exclude)
                    continue;

                if (Application.isPlaying)
                {
                    Object.Destroy(child);
                }
                else
                {
                    Object.DestroyImmediate(child);
                }
            }
        }
    }
}
