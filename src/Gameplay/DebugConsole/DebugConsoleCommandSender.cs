/*
 * Generic singleton base for networked debug-command senders. Awake keeps the first instance per T
 * and destroys later duplicates, and OnDestroy frees the slot. Spawned makes the state authority
 * despawn the object when the build disables the Quantum Console.
 */
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    public class DebugConsoleCommandSender<T> : NetworkBehaviour where T : NetworkBehaviour
    {
        protected static T Instance { get; private set; }
        protected static bool CanSendCommands => BuildSettings.Current.EnableQuantumConsole;

        protected virtual void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            // Instance is static per closed generic type, so each T has its own slot.
            Instance = this as T;
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public override void Spawned()
        {
            if (!HasStateAuthority)
            {
                return;
            }

            if (!BuildSettings.Current.EnableQuantumConsole && Object != null)
            {
                Runner.Despawn(Object);
            }
        }
    }
}
