/*
 * Raises a UnityEvent carrying a PlayerRef when a configured keyboard key is pressed, but only if
 * developer shortcuts are enabled in the build settings and the game is busy with character
 * controls on. A press either invokes the event on this peer with the local player or sends an RPC
 * that all peers run with the presser's PlayerRef. When _runInFixedUpdate is set, both paths hand
 * the invocation to TaskScheduler so it runs on the next forward network tick instead of inside
 * Update.
 */
using Fusion;
using Bralezo.Scripts.Gameplay;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace Bralezo.Scripts.Utils
{
    public partial class ShortcutAction : NetworkBehaviour
    {
        [Multiline(2)] [Tooltip("Developer description.")]
        public string DeveloperDescription;

        [SerializeField] private Key _keyToPress;
        [SerializeField] [Tooltip("If true, will not send action over the network but only call pressed event with the local player.")] private bool _localCallOnly;
        [SerializeField] [Tooltip("If true, will run the event execution in fixed update.")] private bool _runInFixedUpdate;
        public UnityEvent<PlayerRef> OnKeyPressed;

        void Awake()
        {
            // Disabling the component stops Unity from calling Update at all, so builds without
            // shortcuts do no per-frame work here.
            if (!BuildSettings.Current.EnableDeveloperShortcuts)
            {
                enabled = false;
            }
        }

        private void Update()
        {
            if (!BuildSettings.Current.EnableDeveloperShortcuts)
            {
                return;
            }

            // Presses are ignored while the game isn't busy or character controls are off, so
            // shortcuts don't fire in menus or during non-gameplay states.
            if (!GameManager.IsGameBusy || !GameManager.Input.IsCharacterControlsEnabled)
            {
                return;
            }

            if (Keyboard.current[_keyToPress].wasPressedThisFrame)
            {
                if (_localCallOnly)
                {
                    if (_runInFixedUpdate)
                    {
                        // TaskScheduler's static calls need its instance, which it sets when the
                        // local player joins.
                        TaskScheduler.ScheduleNetworkUpdate(() => { OnKeyPressed?.Invoke(Runner.LocalPlayer); });
                    }
                    else
                    {
                        OnKeyPressed?.Invoke(Runner.LocalPlayer);
                    }
                }
                else
                {
                    // The RPC targets All, so the sending peer also runs ExecuteActionRpc and
                    // raises the event with its own PlayerRef.
                    ExecuteActionRpc(Runner.LocalPlayer);
                }
            }
        }

        /// <summary>
        /// Every peer raises the pressed event for the player who pressed the key, deferred to the
        /// next forward network tick when _runInFixedUpdate is set, as for local calls.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.All)]
        private void ExecuteActionRpc(PlayerRef player)
        {
            if (_runInFixedUpdate)
            {
                TaskScheduler.ScheduleNetworkUpdate(() => { OnKeyPressed?.Invoke(player); });
            }
            else
            {
                OnKeyPressed?.Invoke(player);
            }
        }

        public void ToggleBehaviour(Behaviour component)
        {
            // Each call inverts the current state, so two calls restore the original.
            component.enabled = !component.enabled;
        }
    }
}
