/*
 * Marks a transform as the IK target for the AvatarIKGoal chosen in the inspector.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.ItemIk
{
    public class HandIkTarget : MonoBehaviour
    {
        [SerializeField]
        private AvatarIKGoal _targetGoal;

        public AvatarIKGoal TargetGoal => _targetGoal;
    }
}
