/*
 * Ties a serialized LifeStateListener to this actor while the component is enabled, so its
 * per-state handlers run only during that time.
 */
using Bralezo.Scripts.CharacterController;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Health
{
    public class ActorLifeStateListener : ActorComponent
    {
        [SerializeField] private LifeStateListener _listener = new LifeStateListener();
        
        protected override void OnAwake()
        {
            EnableIfActorSpawned();
        }

        private void OnEnable()
        {
            _listener.Activate(Actor);
        }

        private void OnDisable()
        {
            _listener.Deactivate();
        }
    }
}
