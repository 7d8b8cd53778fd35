/*
 * Resets the active input manager's state when this component is enabled and again when it is
 * disabled, passing true and then false as the first flag.
 */
using UnityEngine;

namespace Bralezo.Scripts.Input
{
    public class DefaultGameInputController : MonoBehaviour
    {
        [SerializeField] private InputManager _inputManager;

        private void OnEnable()
        {
            InputManager.Active.ResetState(true, false);
        }

        private void OnDisable()
        {
            InputManager.Active.ResetState(false, false);
        }
    }
}
