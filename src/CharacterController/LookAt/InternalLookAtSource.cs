/*
 * Plain look-at source whose priority is fixed at construction while enabled state and target
 * remain settable.
 */
namespace Bralezo.Scripts.CharacterController.LookAt {
    using CharacterController.LookAt;
    using UnityEngine;

    public class InternalLookAtSource : ILookAtSource {
        public int Priority { get; }
        public bool IsEnabled { get; set; }
        public Transform Target { get; set; }
        public bool IsDirectionTarget { get; set; }

        public InternalLookAtSource(int priority) {
            Priority = priority;
        }
    }
}
