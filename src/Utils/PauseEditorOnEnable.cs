/*
 * Pauses the editor through Debug.Break a configurable number of seconds after each enable.
 */
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    public class PauseEditorOnEnable : MonoBehaviour
    {
        [SerializeField]
        float _delay;

        void OnEnable()
        {
            Invoke(nameof(Pause), _delay);
        }

        void Pause()
        {
            Debug.Break();
        }
    }
}
