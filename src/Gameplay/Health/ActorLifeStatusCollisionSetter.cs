using Fusion.Addons.KCC;
using Bralezo.Scripts.Gameplay.Characters.Ragdoll;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Health
{
    /// <summary>
    /// Turns the ragdoll on and the KCC and its collider off whenever the actor is not alive.
    /// </summary>
    [RequireComponent(typeof(ActorLifeStatus))]
    public class ActorLifeStatusCollisionSetter : MonoBehaviour
    {
        [SerializeField] private KCC _kcc;
        [SerializeField] private ActorRagdoll _ragdoll;
        
        private ActorLifeStatus _lifeStatus;

        private void Awake()
        {
            _lifeStatus = GetComponent<ActorLifeStatus>();
            // Subscribed in Awake and removed in OnDestroy, so disabling this component does not
            // stop collision updates.
            _lifeStatus.LifeStateChangedLocal += LifeStatus_LifeStateChangedLocal;
        }

        private void OnDestroy()
        {
            _lifeStatus.LifeStateChangedLocal -= LifeStatus_LifeStateChangedLocal;
        }

        // Change active status of kcc over network instead of local as in some instances the local kcc won't get
        // updated in time and it won't result to the same end result as everything else (if gameplay managed to move
        // the model) would.
        private void LifeStatus_LifeStateChangedLocal(LifeStateChangedData args)
        {
            // Ragdoll switches immediately while the KCC waits for the network update, so the two
            // can differ for a short time.
            _ragdoll?.SetRagdollActive(args.LifeState != LifeState.Alive);
            
            TaskScheduler.ScheduleNetworkUpdate(() =>
            {
                // Unlike the ragdoll and collider, this call has no null check, so _kcc must be
                // assigned.
                _kcc.SetActive(args.LifeState == LifeState.Alive);
                
            });
                
            // The collider object is toggled right away, in addition to the scheduled KCC change.
            _kcc?.Collider?.gameObject.SetActive(args.LifeState == LifeState.Alive);
        }
    }
}
