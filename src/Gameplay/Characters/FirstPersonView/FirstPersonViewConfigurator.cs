/*
 * Moves every FirstPersonViewHiddenObject under this character onto _hiddenLayer, but only on the
 * peer with input authority. Apply does the same for the marked objects under any given
 * GameObject.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.FirstPersonView
{
    public class FirstPersonViewConfigurator : NetworkBehaviour
    {
        [SerializeField]
        private int _hiddenLayer = 22;

        private readonly List<FirstPersonViewHiddenObject> _thirdPersonOnlyObjects = new();

        private void Awake()
        {
            // The list is built once, inactive objects included, so marked objects added later are
            // reached only through Apply.
            _thirdPersonOnlyObjects.Clear();

            var thirdPersonOnlyObjects = GetComponentsInChildren<FirstPersonViewHiddenObject>(true);

            foreach (FirstPersonViewHiddenObject thirdPersonOnlyObject in thirdPersonOnlyObjects)
            {
                _thirdPersonOnlyObjects.Add(thirdPersonOnlyObject);
            }
        }

        public void Apply(GameObject target)
        {
            // Searches the target afresh on each call, inactive objects included.
            var thirdPersonOnlyObjects = target.GetComponentsInChildren<FirstPersonViewHiddenObject>(true);
            
            foreach (FirstPersonViewHiddenObject thirdPersonOnlyObject in thirdPersonOnlyObjects)
            {
                thirdPersonOnlyObject.SetLayer(_hiddenLayer);
            }
        }

        public override void Spawned()
        {
            // Peers without input authority leave the marked objects on their current layers.
            if (!Object.HasInputAuthority)
            {
                return;
            }

            foreach (FirstPersonViewHiddenObject thirdPersonOnlyObject in _thirdPersonOnlyObjects)
            {
                thirdPersonOnlyObject.SetLayer(_hiddenLayer);
            }
        }
    }
}
