using Fusion;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Detectables
{
    /// <summary>
    /// Anything a player can look at and receive context info from.
    /// </summary>
    public interface IDetectableObject : IUnityObject, ISpawnAware
    {
        NetworkBehaviourId NetworkBehaviourId { get; }

        /// <returns>True if the given actor can detect this object right now, false otherwise.</returns>
        bool CanBeDetectedBy(ActorController actor);

        /// <summary>
        /// Update the context info to use for this object.
        /// </summary>
        void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo);

        /// <summary>
        /// Defaults to 0 unless an implementer overrides it.
        /// </summary>
        int DetectionPriority => 0;
    }

    public static class DetectableObjectExtensions
    {
        /// <summary>
        /// Alias for GetComponent that checks validity of the object as well.
        /// </summary>
        public static bool Is<T>(this IDetectableObject current, out T target)
        {
            // Fails when the object is not a valid network object, so callers never read
            // components from despawned objects.
            if (current.IsValidNetworkObject() == false)
            {
                target = default;
                return false;
            }

            // Searches only the detectable's own GameObject, not its children.
            target = current.GameObject.GetComponent<T>();
            return target != null;
        }
    }
}
