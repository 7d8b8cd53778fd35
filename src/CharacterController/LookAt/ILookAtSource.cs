/*
 * Describes one prioritized look-at slot. The default methods set the target, the mode and the
 * enabled flag together. As default interface members, they can only be called through an
 * ILookAtSource-typed reference.
 */
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.LookAt
{
    public interface ILookAtSource
    {
        public int Priority { get; }
        public bool IsEnabled { get; set; }
        public Transform Target { get; set; }
        public bool IsDirectionTarget { get; set; }

        public void SetTarget(Transform target, bool isDirectionTarget = false)
        {
            Target = target;
            IsDirectionTarget = isDirectionTarget;
            IsEnabled = true;
        }

        public void SetDirectionTarget(Transform direction)
        {
            Target = direction;
            IsDirectionTarget = true;
            IsEnabled = true;
        }

        /// <summary>
        /// Leaves IsDirectionTarget unchanged; the next SetTarget or SetDirectionTarget overwrites
        /// it anyway.
        /// </summary>
        public void Clear()
        {
            Target = null;
            IsEnabled = false;
        }
    }
}
