/*
 * While enabled, registers a target object under a group in the game manager's registry, and
 * removes it again on disable.
 */
using System;
using GodspearP.ManageMyPackages.Runtime;
using Bralezo.Scripts.Utils;
using UnityEngine;
using UnityEngine.Serialization;
using VInspector;

namespace Bralezo.Scripts.Gameplay.RegisteredObjects
{
    public class RegisteredObject : MonoBehaviour
    {
        [SerializeField] private MonoBehaviour _target;
        [SerializeField] private RegisteredObjectGroup _groupId;

        /// <summary>
        /// An unassigned _target falls back to this component.
        /// </summary>
        private UnityEngine.Object Target => _target ?? this;

        private void OnEnable()
        {
            GameManager.RegisteredObjects.Register(_groupId, Target);
        }

        private void OnDisable()
        {
            // Skips removal when no GameManager instance exists.
            if (GameManager.HasInstance)
                GameManager.RegisteredObjects.Unregister(_groupId, Target);
        }
    }
}
