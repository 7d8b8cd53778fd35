/*
 * Defines the event payloads that request camera shakes. One event is a one-shot shake with an
 * optional source position; the other two start and stop sustained shakes, which are matched by an
 * integer source identifier.
 */
using Bralezo.Scripts.Gameplay.GameEvents;
using System;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.PlayerCamera
{
    public sealed class PlayerCameraShakeEvent : GameEvent
    {
        public PlayerCameraShakePreset Preset { get; }
        /// <summary>
        /// The single-argument constructor leaves this false, and the shaker then applies full
        /// strength without distance falloff.
        /// </summary>
        public bool HasSourcePosition { get; set; }
        public Vector3 SourcePosition { get; set; }

        public PlayerCameraShakeEvent(PlayerCameraShakePreset preset)
        {
            Preset = preset;
        }

        public PlayerCameraShakeEvent(
            PlayerCameraShakePreset preset,
            Vector3 sourcePosition)
        {
            Preset = preset;
            HasSourcePosition = true;
            SourcePosition = sourcePosition;
        }
    }

    public sealed class StartPlayerCameraSustainedShakeEvent : GameEvent
    {
        public PlayerCameraShakePreset Preset { get; }
        public int SourceIdentifier { get; }

        /// <summary>
        /// The shaker reads the source position through this supplier each frame rather than
        /// storing one position.
        /// </summary>
        public Func<Vector3> SourcePositionSupplier { get; private set; }

        public StartPlayerCameraSustainedShakeEvent(
            PlayerCameraShakePreset preset,
            int sourceIdentifier,
            Vector3 sourcePosition)
        {
            Preset = preset;
            SourceIdentifier = sourceIdentifier;
            // Captures the position once, so the shake source stays fixed.
            SourcePositionSupplier = () => sourcePosition;
        }

        public StartPlayerCameraSustainedShakeEvent(
            PlayerCameraShakePreset preset,
            int sourceIdentifier,
            Transform sourceTransform)
        {
            Preset = preset;
            SourceIdentifier = sourceIdentifier;
            // Reads the transform's position on every call, so the shake source follows the
            // transform while it moves.
            SourcePositionSupplier = () => sourceTransform.position;
        }
    }

    public sealed class StopPlayerCameraSustainedShakeEvent : GameEvent
    {
        /// <summary>
        /// A stop event affects only the sustained shake started with this same identifier.
        /// </summary>
        public int SourceIdentifier { get; }

        public StopPlayerCameraSustainedShakeEvent(int sourceIdentifier)
        {
            SourceIdentifier = sourceIdentifier;
        }
    }
}
