using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
    public class AnimationEventHandler : MonoBehaviour
    {
        // Triggered via the weapon animations
        public void ExecuteEvent(string eventName)
        {
        }
    }
}
