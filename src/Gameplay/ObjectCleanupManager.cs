/*
 * Turns off HighlightPlus highlighting in two cases: on a despawned network object's hierarchy
 * whenever a despawn event arrives while this component is enabled, and on every highlighter found
 * when the game's busy state turns inactive.
 */
using Bralezo.Scripts.Gameplay.GameEvents;
using HighlightPlus;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay
{
    public class ObjectCleanupManager : MonoBehaviour
    {
        private void Awake()
        {
            // Subscribed in Awake rather than OnEnable, so the shutdown cleanup still runs while
            // this component is disabled; GameManager.GameBusy must already exist at that point.
            GameManager.GameBusy.Inactive.Subscribe(this.OnGameShutdown);
        }

        private void OnEnable()
        {
            GameEvent.AddListener<NetworkObjectDespawned>(this.OnObjectDespawned);
        }
        
        private void OnDisable()
        {
            GameEvent.RemoveListener<NetworkObjectDespawned>(this.OnObjectDespawned);
        }

        private void OnObjectDespawned(NetworkObjectDespawned despawned)
        {
            if (despawned.NetworkObject != null)
            {
                // Safeguard: unhighlight objects when they despawn.
                var highlighters = despawned.NetworkObject.GetComponentsInChildren<HighlightEffect>();
                // GetComponentsInChildren without arguments skips inactive children, so
                // highlighters under inactive objects keep their state.
                foreach (var h in highlighters)
                {
                    h.highlighted = false;
                    h.enabled = false;
                }
            }
        }
        
        private void OnGameShutdown()
        {
            var highlighters = FindObjectsByType<HighlightEffect>();
            foreach( var highlighter in highlighters)
            {
                // Skips highlighters that Unity already reports as destroyed.
                if (highlighter != null)
                {
                    highlighter.enabled = false;
                    highlighter.highlighted = false;
                }
            }
        }
    }
}
