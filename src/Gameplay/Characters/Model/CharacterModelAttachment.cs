/*
 * Marks a point on a character model where another attachment can be parented. The child is then
 * snapped to zero local position and rotation.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Model {
    public class CharacterModelAttachment : MonoBehaviour {
        [System.Serializable]
        public enum AttachMode {
            AnimatorBoneId,
            AttachmentId,
            ParentTransformName,
        }
        
        public AttachMode Mode;
        public HumanBodyBones BoneId;
        public string AttachmentId;
        
        public bool HasAttachmentId => !string.IsNullOrEmpty(AttachmentId);

        /// <summary>
        /// SetParent keeps world position by default, so Unity adjusts the child's local scale to
        /// preserve its world scale. Only position and rotation are then reset onto this point.
        /// </summary>
        public void Attach(CharacterModelAttachment other) {
            other.transform.SetParent(transform);
            other.transform.localPosition = Vector3.zero;
            other.transform.localEulerAngles = Vector3.zero;
        }
    }
}
