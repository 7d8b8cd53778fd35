/*
 * Smoking activity that moves a cigarette prop into the NPC's right hand while the state is
 * rendered. The prop's starting parent and local offsets are captured once at initialization and
 * reused as its pose in the hand. The smoke effect follows the activity status.
 */
using System;
using Bralezo.Scripts.CharacterController.NPC;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    [Serializable]
    public class GoSmokeState : GenericNpcActivityState
    {
        [SerializeField] private GameObject _cigarette;
        [SerializeField] private GameObject _smokeEffect;
        
        private Transform _originalParent;
        private Vector3 _offsetPosition;
        private Quaternion _offsetRotation;
        
        protected override void OnInitialize()
        {
            base.OnInitialize();
            
            _cigarette.gameObject.SetActive(false);
            _originalParent = _cigarette.transform.parent;
            _offsetPosition = _cigarette.transform.localPosition;
            _offsetRotation = _cigarette.transform.localRotation;
        }
        
        protected override void OnEnterStateRender()
        {
            base.OnEnterStateRender();
            
            var rightHand = Actor.Animator.GetBoneTransform(HumanBodyBones.RightHand);
            // Passing false keeps local values, and the stored offsets are then applied relative
            // to the hand bone.
            _cigarette.transform.SetParent(rightHand, false);
            _cigarette.transform.localPosition = _offsetPosition;
            _cigarette.transform.localRotation = _offsetRotation;
            _cigarette.gameObject.SetActive(true);
            _smokeEffect.SetActive(false);
        }

        public override void OnRenderStatusIdChanged()
        {
            base.OnRenderStatusIdChanged();
            // Smoke shows only in the ExecutingActivity status; any other status hides it.
            _smokeEffect.SetActive(Status == NpcActivityStatus.ExecutingActivity);
        }

        protected override void OnExitStateRender()
        {
            base.OnExitStateRender();
            // The prop goes back under its original parent while hidden; the next entry reapplies
            // the stored hand offsets.
            _cigarette.transform.SetParent(_originalParent);
            _cigarette.gameObject.SetActive(false);
        }
    }
}
