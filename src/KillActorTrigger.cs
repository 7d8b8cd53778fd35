/*
 * Trigger volume that, on the server only, collects actors on the configured layers that stay
 * inside it. In FixedUpdate it requests the configured life state for each of them. Actors are
 * found through an ActorController on the collider or a parent, and each is queued at most once
 * per batch. Turning CanKill off discards the queue and, while playing, hides the editor gizmo.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Health;
using GodspearP.BasicUtilities;
using System.Collections.Generic;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class KillActorTrigger : MonoBehaviour
    {
        [SerializeField]
        private NetworkObject _lifeStateChangeRequester;
        [SerializeField]
        private LayerMask _actorMask;
        [SerializeField]
        private LifeState _lifeStateToSet;
        private readonly List<ActorLifeStatus> _actorsToKill = new();
        public bool CanKill { get; set; } = true;

        private void OnTriggerStay(Collider other)
        {
            if (!GameManager.Runner.IsServer)
            {
                return;
            }

            if (!TryGetActorLifeComponent(other, out ActorLifeStatus lifeComponent))
            {
                return;
            }

            // Several colliders of one actor add it only once; the list is emptied on every
            // FixedUpdate.
            _actorsToKill.AddIfNotExists(lifeComponent);
        }

        private bool TryGetActorLifeComponent(Collider other, out ActorLifeStatus actorLifeStatus)
        {
            actorLifeStatus = null;

            if (!other.gameObject.IsInLayerMask(_actorMask))
            {
                return false;
            }

            ActorController actorController = other.GetComponentInParent<ActorController>();
            if (actorController == null || actorController.LifeStatus == null)
            {
                return false;
            }

            actorLifeStatus = actorController.LifeStatus;
            return true;
        }

        private void FixedUpdate()
        {
            if (!CanKill)
            {
                _actorsToKill.Clear();
                return;
            }

            // Walking backward keeps the remaining indices valid after each RemoveAt.
            for (int i = _actorsToKill.Count - 1; i >= 0; i--)
            {
                ActorLifeStatus actorLifeStatus = _actorsToKill[i];
                // Without an assigned requester, the actor's own network object is used as the
                // requester.
                NetworkObject requester = _lifeStateChangeRequester ?? actorLifeStatus.Object;
                actorLifeStatus.RequestLifeStateChange(requester, _lifeStateToSet, 1, false);
                _actorsToKill.RemoveAt(i);
            }
        }

        private void OnDrawGizmos()
        {
            DrawTriggerIcon();
        }

        private void OnDrawGizmosSelected()
        {
            DrawTriggerIcon();
        }

        private void DrawTriggerIcon()
        {
            // Outside play mode the icon is drawn regardless of CanKill.
            if (Application.isPlaying && !CanKill)
            {
                return;
            }

            Gizmos.DrawIcon(transform.position, "console.erroricon@2x", true);
        }
    }
}
