/*
 * Shares where a character is looking with other peers and turns eye transforms toward that point.
 * On the state-authority peer, FixedUpdate reads the locomotion's look source, raycasts along it
 * and writes the networked direction, distance, point and pitch. On other peers, Spawned attaches
 * this component as the character's look source, so the controller reads the replicated direction
 * and the position of _lookOrigin. Every peer turns the eyes toward LookPoint in LateUpdate at a
 * capped angular speed. Both update methods wait until Spawned has run.
 */
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.Utils.Attributes;
using Bralezo.Scripts.Utils.Extensions;
using JetBrains.Annotations;
using Opsive.Shared.Events;
using Opsive.UltimateCharacterController.Character;
using Opsive.UltimateCharacterController.Inventory;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network
{
    public class NetworkLookSource : NetworkBehaviour, ILookSource
    {
        [SerializeField] 
        private Transform _lookOrigin;
        [SerializeField] 
        private List<Transform> _eyes = new();
        /// <summary>
        /// Degrees per second. At 360 and a 60 fps frame, each eye turns at most 6 degrees per
        /// frame.
        /// </summary>
        [SerializeField]
        private float _eyeRotationSpeed = 360f;
        
        [SerializeField, AutoAssign(false)]
        private UltimateCharacterLocomotion _locomotion;
        [SerializeField, AutoAssign]
        private CharacterIK _ik;

        [Networked, OnChangedRender(nameof(OnPointChanged))]
        public Vector3 LookPoint { get; set; }
        
        [Networked]
        public Vector3 LookDirection { get; set; }
        
        [Networked]
        public float LookDirectionDistance { get; set; }
        
        [Networked]
        public float Pitch { get; set; }

        private bool _hasSpawned;
        
        GameObject ILookSource.GameObject => gameObject;
        Transform ILookSource.Transform => transform;
        /// <summary>
        /// Both overloads ignore their arguments and return the replicated direction.
        /// </summary>
        Vector3 ILookSource.LookDirection(bool characterLookDirection) => LookDirection;
        Vector3 ILookSource.LookDirection(Vector3 lookPosition, bool characterLookDirection, int layerMask, bool includeRecoil, bool includeMovementSpread) => LookDirection;
        Vector3 ILookSource.LookPosition(bool characterLookPosition) => _lookOrigin.position;

        public override void Spawned()
        {
            // Only remote copies take this as their look source. The authority keeps its own look
            // source, which FixedUpdate samples.
            if (!HasStateAuthority)
            {
                EventHandler.ExecuteEvent<ILookSource>(_locomotion.gameObject, "OnCharacterAttachLookSource", this);
            }
            _hasSpawned = true;
        }

        private void FixedUpdate()
        {
            if (!_hasSpawned)
                return;
            
            // Peers without authority only read the networked values and never write them.
            if (!HasStateAuthority || _locomotion.LookSource == null)
                return;
            
            var lookSource = _locomotion.LookSource;
            var ray = new Ray(lookSource.LookPosition(true), lookSource.LookDirection(true).normalized);
            LookDirection = ray.direction;
            LookDirectionDistance = lookSource.LookDirectionDistance;
            if (Physics.Raycast(ray, out var hit, lookSource.LookDirectionDistance))
            {
                // On a hit against a LookTarget, found in the collider's children or parents, the
                // point snaps to the target transform nearest the ray origin. If none is returned,
                // it falls back to the hit point.
                if (hit.collider.TryGetComponentInChildren<Gameplay.Characters.LookTarget>(out var target) || hit.collider.TryGetComponentInParent(out target))
                {
                    var targetPoint = target.GetNearestTargetFromPoint(ray.origin);
                    LookPoint = targetPoint != null ? targetPoint.position : hit.point;
                }
                else
                {
                    LookPoint = hit.point;
                }
                // On a hit, the ray direction is replaced by the unnormalized vector from
                // _lookOrigin to the hit point, so the stored direction starts at this component's
                // origin rather than at the look source's position.
                LookDirection = hit.point - _lookOrigin.position;
            }
            else
                LookPoint = ray.GetPoint(LookDirectionDistance);
            Pitch = lookSource.Pitch;
        }

        private void LateUpdate()
        {
            if (!_hasSpawned)
                return;
            foreach (var eye in _eyes)
            {
                var targetRotation = Quaternion.LookRotation((LookPoint - eye.position).normalized);
                // RotateTowards limits each frame's turn to _eyeRotationSpeed times deltaTime
                // degrees.
                eye.rotation = Quaternion.RotateTowards(eye.rotation, targetRotation, _eyeRotationSpeed * Time.deltaTime);
            }
        }

        private void OnPointChanged()
        {
            
        }
    }
}
