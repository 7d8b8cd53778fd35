/*
 * Opens the how-to-play popup automatically the first time a chosen networked event is published,
 * after a configurable delay. Later publications of that event are ignored for the lifetime of
 * this instance.
 */
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Menus.Popups.Implementations
{
    public class HowToPlayPopupAutoOpener : MonoBehaviour
    {
        #region Serialized Fields
        
        [SerializeField] 
        private NetworkedEventConfig _configToOpenWindow;
        
        [SerializeField] 
        private float _delayedOpenTime;
        
        private bool _hasOpenedForThisPlayer;
        
        #endregion
        #region Methods
        
        private void Start()
        {
            GameManager.NetworkedEvents.OnEventPublished += ProcessNetworkedEvent;
        }

        private void OnDestroy()
        {
            // During teardown the GameManager may already be gone, so unsubscribing is skipped
            // rather than reaching through a missing instance.
            if (SingletonMonoBehaviour<GameManager>.Instance == null)
            {
                return;
            }

            GameManager.NetworkedEvents.OnEventPublished -= ProcessNetworkedEvent;
        }

        private void ProcessNetworkedEvent(NetworkedEventConfig config)
        {
            // The flag is set before opening, so a repeat of the same event can't queue a second
            // popup.
            if (config == _configToOpenWindow && !_hasOpenedForThisPlayer)
            {
                _hasOpenedForThisPlayer = true;
                PopupManager.OpenPopup(PopupType.HowToPlay, delay: _delayedOpenTime);
            }
        }
        #endregion
    }
}
