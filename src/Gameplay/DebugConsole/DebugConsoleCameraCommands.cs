/*
 * Quantum Console commands that drive the debug free camera on a PlayerCameraController found in
 * the scene. The toggle commands read the camera's current state, invert it and pass it through
 * the private setters. Those setters apply the change and return the status text that the console
 * prints. Every command resolves the camera through GetPlayerCamera first, which calls
 * RecordingTools.EnsureAvailable and throws when no camera exists yet. A missing camera therefore
 * surfaces as a console error before any setting is touched.
 */
using System;
using System.Linq;
using Bralezo.Scripts.CharacterController.PlayerCamera;
using Bralezo.Scripts.Trailer;
using QFSW.QC;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    public static class DebugConsoleCameraCommands
    {
        [Command("freecam", "Toggle a temporary free roaming camera.", MonoTargetType.All)]
        public static string ToggleFreeCamera()
        {
            var playerCamera = GetPlayerCamera();
            // The new state is derived from the live state, so running freecam twice returns to
            // the starting mode.
            return SetFreeCamera(playerCamera, !playerCamera.IsFreeCameraActive);
        }

        [Command("freecam-enable", "Enable the debug free roaming camera.", MonoTargetType.All)]
        public static string SetFreeCamera(bool enabled = true)
        {
            return SetFreeCamera(GetPlayerCamera(), enabled);
        }

        [Command("freecam-player", "Toggle control returning to the player while freecam flight is paused.", MonoTargetType.All)]
        public static string ToggleFreeCameraPlayerControl()
        {
            var playerCamera = GetPlayerCamera();
            // Same toggle pattern as freecam, applied to the parked-flight player-control flag
            // instead of the free camera itself.
            return SetFreeCameraPlayerControl(playerCamera, !playerCamera.IsFreeCameraPlayerControlActive);
        }

        [Command("freecam-player-enable", "Return control to the player while keeping the debug free camera flight pausable.", MonoTargetType.All)]
        public static string SetFreeCameraPlayerControl(bool enabled = true)
        {
            return SetFreeCameraPlayerControl(GetPlayerCamera(), enabled);
        }

        [Command("freecam-speed", "Set the flight speed used by freecam.", MonoTargetType.All)]
        public static void SetFreeCameraSpeed(float speed)
        {
            // The bounds are inclusive, so 0.05 and 200 pass while 0.04 or 250 throw. NaN needs
            // its own check because every comparison with NaN is false, so it would slip past both
            // bounds.
            if (float.IsNaN(speed) || float.IsInfinity(speed) || speed < 0.05f || speed > 200f)
            {
                throw new ArgumentOutOfRangeException(nameof(speed), "Speed must be between 0.05 and 200.");
            }

            GetPlayerCamera().FreeCamera.MoveSpeed = speed;
        }

        [Command("freecam-smoothing", "Set freecam position and rotation smoothing times.", MonoTargetType.All)]
        public static void SetFreeCameraSmoothing(float positionSmoothTime, float rotationSmoothing)
        {
            // Zero is accepted for both values. Nothing is assigned unless both values pass, so a
            // bad second argument leaves the first unchanged too.
            if (float.IsNaN(positionSmoothTime) || float.IsInfinity(positionSmoothTime) || positionSmoothTime < 0f ||
                float.IsNaN(rotationSmoothing) || float.IsInfinity(rotationSmoothing) || rotationSmoothing < 0f)
            {
                throw new ArgumentOutOfRangeException("Smoothing values must be finite and non-negative.");
            }

            var freeCamera = GetPlayerCamera().FreeCamera;
            freeCamera.PositionSmoothTime = positionSmoothTime;
            freeCamera.RotationSmoothing = rotationSmoothing;
        }

        private static string SetFreeCamera(PlayerCameraController camera, bool enabled)
        {
            camera.SetFreeCameraActive(enabled);
            // The enabled message doubles as the in-console help for the flight controls.
            return enabled
                ? "Freecam enabled. Close the console to fly. Keyboard: WASD + mouse, E/Space up, Q down, Shift fast, Ctrl slow, wheel speed. Controller: left stick fly, right stick look, RT up, LT down, RB fast, LB slow."
                : "Freecam disabled. Player camera restored.";
        }

        private static string SetFreeCameraPlayerControl(PlayerCameraController camera, bool enabled)
        {
            camera.SetFreeCameraPlayerControl(enabled);
            return enabled
                ? "Freecam parked. Close the console to control your character. Run freecam-player again to resume flying."
                : "Freecam flight resumed. Close the console to fly.";
        }

        /// <summary>
        /// Shared lookup for every command, so each command gets the same precondition and the same
        /// error text.
        /// </summary>
        private static PlayerCameraController GetPlayerCamera()
        {
            // Runs before the lookup on every call, including calls that then throw because no
            // camera is found.
            RecordingTools.EnsureAvailable();

            // FindAnyObjectByType gives no ordering guarantee, so if several controllers are
            // active, which one is changed is not fixed.
            var playerCamera = UnityEngine.Object.FindAnyObjectByType<PlayerCameraController>();
            if (playerCamera == null)
            {
                throw new InvalidOperationException("No active player camera found. Start gameplay first.");
            }

            return playerCamera;
        }
    }
}
