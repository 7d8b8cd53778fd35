/*
 * Holds a snapshot of a scene object's local position, rotation and scale taken in Start. A static
 * dictionary keyed by string ids holds Data entries shared by all instances.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Bralezo.Scripts.EditorTools
{
    public class SavePlayModeTransform : MonoBehaviour
    {
        #region TEST Transform from play mode to stay (so useful!)

        private static readonly Dictionary<string, Data> Saved = new Dictionary<string, Data>();

        [Tooltip("Must be unique.")]
        public string ObjectId; // Handwave your UUID which must be unique in a scene

        [FoldoutGroup("Has Saved Transform")] Data _startValues;

        void Start()
        {
            // Because the snapshot is taken in Start, it reflects the transform after any Awake
            // changes but before later play-mode edits.
            _startValues = new Data
            {
                LocalPosition = transform.localPosition,
                LocalRotation = transform.localRotation,
                LocalScale = transform.localScale
            };
        }

        [System.Serializable]
        struct Data
        {
            public Vector3 LocalPosition;
            public Quaternion LocalRotation;
            public Vector3 LocalScale;
        }

        #endregion
    }
}
