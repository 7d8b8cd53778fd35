/*
 * Console commands that request life-state changes (alive, knocked out, dead) for four kinds of
 * target: the local player, the actor the local player last looked at, every player, or every
 * non-player actor. Update follows the look-at raycast, so the lookat commands act on the last
 * actor seen even after the view moves away. Every request goes through RequestLifeStateChange
 * with the local player's network object as the source and 1f as the third argument.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Health;
using QFSW.QC;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    public class DebugConsoleHealthCommands : DebugConsoleCommandSender<DebugConsoleHealthCommands>
    {
        /// <summary>
        /// Remembering the raycast object lets Update skip GetComponentInParent until the target
        /// changes.
        /// </summary>
        public static GameObject LastLookatObject;
        public static ActorLifeStatus LastLookatStatus { get; private set; }

        private void Update()
        {
            if (GameManager.LocalPlayer == null || GameManager.LocalPlayer.LookAt == null) return;

            // Looking at nothing keeps the previous target, so lookat commands still reach an
            // actor after the crosshair leaves it.
            if (GameManager.LocalPlayer.LookAt.RaycastObject == null ||
                GameManager.LocalPlayer.LookAt.RaycastObject == LastLookatObject) return;

            LastLookatObject = GameManager.LocalPlayer.LookAt.RaycastObject;
            var lifeStatus = GameManager.LocalPlayer.LookAt.RaycastObject.GetComponentInParent<ActorController>()
                ?.LifeStatus;
            // An object with no ActorController parent still updates LastLookatObject but leaves
            // LastLookatStatus on the previous actor.
            if (lifeStatus != null) LastLookatStatus = lifeStatus;
        }

        [Command("revive"), DisableInRelease]
        public static void Revive()
        {
            if (!CanSendCommands) return;
            SetLifeState(LifeState.Alive);
        }

        [Command("stun"), DisableInRelease]
        public static void Knockout()
        {
            if (!CanSendCommands) return;
            SetLifeState(LifeState.KnockedOut);
        }

        [Command("die"), DisableInRelease]
        public static void Die()
        {
            if (!CanSendCommands) return;
            SetLifeState(LifeState.Dead);
        }

        [Command("killp"), DisableInRelease]
        public static void KillAllPlayers()
        {
            if (!CanSendCommands) return;
            // This loop includes the local player along with every other PlayerActor.
            foreach (var actor in UnityEngine.Object.FindObjectsByType<PlayerActor>())
                actor.LifeStatus?.RequestLifeStateChange(GameManager.LocalPlayer.Object, LifeState.Dead, 1f);
        }

        public static void SetLifeState(LifeState state)
        {
            if (!CanSendCommands) return;
            GameManager.LocalPlayer.LifeStatus.RequestLifeStateChange(GameManager.LocalPlayer.Object, state, 1f);
        }

        [Command("lookatrevive"), DisableInRelease]
        public static void ReviveLookat()
        {
            if (!CanSendCommands) return;
            SetLookatLifeState(LifeState.Alive);
        }

        [Command("lookatstun"), DisableInRelease]
        public static void KnockoutLookat()
        {
            if (!CanSendCommands) return;
            SetLookatLifeState(LifeState.KnockedOut);
        }

        [Command("lookatdie"), DisableInRelease]
        public static void KillLookat()
        {
            if (!CanSendCommands) return;
            SetLookatLifeState(LifeState.Dead);
        }

        public static void SetLookatLifeState(LifeState state)
        {
            if (!CanSendCommands) return;
            // Nothing happens until Update has seen at least one actor with a LifeStatus.
            if (LastLookatStatus == null) return;
            LastLookatStatus.RequestLifeStateChange(GameManager.LocalPlayer.Object, state, 1f);
        }

        [Command("stunn"), DisableInRelease]
        public static void KnockoutAllNpcs()
        {
            if (!CanSendCommands) return;
            SetAllNpcLifeStates(LifeState.KnockedOut);
        }

        [Command("killn"), DisableInRelease]
        public static void KillAllNpcs()
        {
            if (!CanSendCommands) return;
            SetAllNpcLifeStates(LifeState.Dead);
        }

        [Command("revn"), DisableInRelease]
        public static void ReviveAllNpcs()
        {
            if (!CanSendCommands) return;
            SetAllNpcLifeStates(LifeState.Alive);
        }

        public static void SetAllNpcLifeStates(LifeState state)
        {
            if (!CanSendCommands) return;

            var actors = UnityEngine.Object.FindObjectsByType<ActorController>();
            foreach (var actor in actors)
                if (actor is not PlayerActor)
                    actor.LifeStatus?.RequestLifeStateChange(GameManager.LocalPlayer.Object, state, 1f);
        }
    }
}
