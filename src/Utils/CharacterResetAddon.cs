/*
 * On Reset, destroys or deactivates its game object according to two inspector flags, with destroy
 * taking precedence. It then raises the configured UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Utils
{
    public class CharacterResetAddon : MonoBehaviour
    {
        [SerializeField]
        bool _removeOnReset;
        [SerializeField]
        bool _disableOnReset;
        [SerializeField]
        UnityEvent _onReset;

        // PUBLIC METHODS ------------------------------------------------------

        public void Reset()
        {
            if (_removeOnReset)
            {
                Destroy(gameObject);
            }
            else if (_disableOnReset)
            {
                gameObject.SetActive(false);
            }

            // Raised in every case, even after Destroy, because Unity defers the actual
            // destruction until later in the frame.
            _onReset?.Invoke();
        }
    }
}
