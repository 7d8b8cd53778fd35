/*
 * Input struct that Fusion collects each tick. It holds movement and look vectors, button states,
 * emote and speed-change ids, a detected object with its detection point, and a throw force.
 */
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
    public struct ActorNetworkInput : INetworkInput
    {
        public ushort EmoteId;
        public ushort SpeedChangeId;
        
        public Vector2 MoveDirection;
        public Vector2 LookRotation;
        
        public Vector2 LookRotationDelta
        {
            get;
            set;
        }

        public int LookRotationVersion;
        public NetworkButtons Actions;
        public NetworkBehaviourId DetectedObject;
        public Vector3 DetectionPoint;
        
        public float ThrowForce;
    }
}
