/*
 * Raises _onGodActive while some god is current and _onGodInactive when the current god is None,
 * listening only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.UI
{
    public class GodConfigurationListener : MonoBehaviour
    {
        [SerializeField] private UnityEvent _onGodActive;
        [SerializeField] private UnityEvent _onGodInactive;
        
        void OnEnable()
        {
            GameManager.God.CurrentGod.Subscribe(Refresh, true);
        }
        void OnDisable()
        {
            GameManager.God.CurrentGod.Unsubscribe(Refresh);
        }
        
        void Refresh(Utils.Gods god)
        {
            // Any god other than None counts as active.
            if (god != Utils.Gods.None)
            {
                _onGodActive?.Invoke();
                return;
            }
            
            _onGodInactive?.Invoke();
        }
    }
}
