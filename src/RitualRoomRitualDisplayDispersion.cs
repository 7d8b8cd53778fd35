/*
 * Moves a set of ritual display objects out to target points while the local player is inside this
 * trigger, and back to their recorded start positions when the player leaves. Start records each
 * display's local position. Entering or leaving flips _playerInTrigger, and UpdateLocations
 * cancels the running move tweens and starts a 0.5 s ease-out-back move for each display toward
 * the current targets. Displays and targets pair by index, so the target list needs at least as
 * many entries as the display list.
 */
using System.Collections.Generic;
using GodspearP.GTween;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class RitualRoomRitualDisplayDispersion : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> _ritualDisplays = new List<GameObject>();
        [SerializeField]
        private List<GameObject> _ritualDisplayTargetPositions = new List<GameObject>();

        private List<Vector3> _startingPositions;
        private bool _playerInTrigger;
        private List<int> _tweenIds = new List<int>();

        private void Start()
        {
            _startingPositions = new List<Vector3>();
            foreach (var ritualDisplay in _ritualDisplays)
                _startingPositions.Add(ritualDisplay.transform.localPosition);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_playerInTrigger) { return; }

            // Only the local player counts: the collider's root must be tagged Player and carry
            // the PlayerActor that GameManager reports as local.
            if (other.transform.root.CompareTag("Player") &&
                GameManager.LocalPlayer != null &&
                other.transform.root.GetComponent<PlayerActor>() == GameManager.LocalPlayer)
            {
                _playerInTrigger = true;
                UpdateLocations();
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (_playerInTrigger == false) { return; }

            if (other.transform.root.CompareTag("Player") &&
                GameManager.LocalPlayer != null &&
                other.transform.root.GetComponent<PlayerActor>() == GameManager.LocalPlayer)
            {
                _playerInTrigger = false;
                UpdateLocations();
            }
        }

        private void UpdateLocations()
        {
            LeanTween.cancel(_tweenIds);
            for (int i = 0; i < _ritualDisplays.Count; i++)
            {
                GameObject ritual = _ritualDisplays[i];

                var targetPosition = new Vector3();
                if (_playerInTrigger) {
                    targetPosition = _ritualDisplayTargetPositions[i].transform.localPosition;
                } else {
                    // Positions recorded in Start are local, matching the moveLocal tween below.
                    targetPosition = _startingPositions[i];
                }

                _tweenIds.Add(LeanTween.moveLocal(ritual, targetPosition, 0.5f).setEaseOutBack().id);
            }
        }
    }
}
