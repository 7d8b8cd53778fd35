/*
 * Shows or hides every ModestyMask object under an actor. Inactive objects are included in the
 * search, so masks hidden earlier can be turned back on.
 */
using Bralezo.Scripts.CharacterController;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    public class ModestyMask: MonoBehaviour
    {
        public static void Toggle(ActorController actor, bool active)
        {
            var allModestyInstances = actor.GetComponentsInChildren<ModestyMask>(true);
            foreach (var actorModesty in allModestyInstances)
            {
                actorModesty.gameObject.SetActive(active);
            }
        }
    }
}
