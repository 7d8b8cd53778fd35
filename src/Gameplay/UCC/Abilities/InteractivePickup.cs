/*
 * An object-detection ability that lets the character pick up a detected Item that is not
 * currently held. Each validation compares the detected object with the one seen last time. It
 * then fires OnObjectDetected events on the character: false for the object that was lost and true
 * for the new one. Once something is detected, an end-of-frame task watches for detection
 * clearing, so the false event still fires when validation stops running. Starting the ability
 * stops it immediately.
 */
#pragma warning disable CS0618
using Bralezo.Scripts.Gameplay.Inventory;
using Opsive.Shared.Events;
using Opsive.UltimateCharacterController.Character;
using Opsive.UltimateCharacterController.Character.Abilities;
using UnityEngine;
using TaskScheduler = Bralezo.Scripts.Utils.TaskScheduler;

namespace Bralezo.Scripts.Gameplay.UCC.Abilities
{
    [System.Serializable]
    public class InteractivePickup : DetectObjectAbilityBase
    {
        private ActorInventory _inventory;

        /// <summary>
        /// The object reported by the last true OnObjectDetected event, cleared when the
        /// end-of-frame check sends its false event.
        /// </summary>
        private GameObject _previousDetectedObject;
        private TaskScheduler.TaskID _lateUpdateID;

        public override bool IsConcurrent => false;

        /// <summary>
        /// Initialize the default values.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            _inventory = m_GameObject.GetComponentInChildren<ActorInventory>();
            if (_inventory == null)
            {
                Debug.LogError("The " + GetType().Name + " ability requires a CharacterInventory component on the same GameObject.");
            }
        }

        protected override bool ValidateObject(GameObject obj, RaycastHit? raycastHit)
        {
            var wasValid = base.ValidateObject(obj, raycastHit);
            
            // Events fire only on a change, so validating the same object repeatedly sends nothing
            // new.
            if (DetectedObject != _previousDetectedObject)
            {
                if (_previousDetectedObject != null)
                {
                    EventHandler.ExecuteEvent(m_GameObject, "OnObjectDetected", _previousDetectedObject, false);
                }

                if (DetectedObject != null)
                {
                    EventHandler.ExecuteEvent(m_GameObject, "OnObjectDetected", DetectedObject, true);
                    
                    // Schedules only when the stored id is zero, so repeated detections do not
                    // stack end-of-frame tasks.
                    if (_lateUpdateID == 0)
                    {
                        _lateUpdateID = TaskScheduler.ScheduleEndOfFrame(CheckObjectStillDetected, true);
                    }
                }
            }

            _previousDetectedObject = DetectedObject;
            return wasValid;
        }

        private void CheckObjectStillDetected()
        {
            // Acts only when something was detected and detection has since cleared. It then sends
            // the false event, forgets the object and stops the task through its stored id.
            if (_previousDetectedObject != null && DetectedObject == null)
            {
                EventHandler.ExecuteEvent(m_GameObject, "OnObjectDetected", _previousDetectedObject, false);
                _previousDetectedObject = null;
                TaskScheduler.StopTask(ref _lateUpdateID);
            }
        }

        /// <summary>
        /// Will the ability start?
        /// </summary>
        /// <returns>True if the ability should start.</returns>
        public override bool CanStartAbility()
        {
            // Requires the root of the detected object to carry an Item component that is not
            // already held.
            return 
                base.CanStartAbility() && 
                DetectedObject != null &&
                DetectedObject.transform.root.TryGetComponent<Item>(out var item) && 
                item.IsHeld == false;
        }

        /// <summary>
        /// The ability has started.
        /// </summary>
        protected override void AbilityStarted()
        {
            base.AbilityStarted();

            if (DetectedObject != null)
            {
                DetectedObject.transform.root.TryGetComponent<Item>(out var item);
            }
            // They key is to stop the ability instead of waiting for the item to be attached to a slot. This will allow the player
            // to immediately start using the item.
            StopAbility();
        }
    }
}
