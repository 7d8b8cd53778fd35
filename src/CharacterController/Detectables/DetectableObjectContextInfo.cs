/*
 * Carries what the UI is told about the object an actor currently detects. Assign is called for
 * each detection: it keeps the old target as previous, resets the flags, icon, profile, highlight
 * and messages to defaults, and then hands the instance to the detectable so it can fill them in.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Detectables
{
    public class DetectableObjectContextInfo
    {
        public PlayerActor Actor { get; private set; }
        public IDetectableObject PreviousDetectableObject { get; private set; }
        public IDetectableObject DetectableObject { get; private set; }
        public bool IsVisible { get; set; }
        public string DisplayName { get; set; }

        public bool HasDisplayIcon => DisplayIcon != null;
        public Sprite DisplayIcon { get; set; }

        public List<string> ContextMessages { get; } = new List<string>();

        public DetectableHighlightMode HighlightMode { get; set; }
        public SuspicionProfile SuspicionProfile { get; set; }
        /// <summary>
        /// True only when a profile is set and reports itself suspicious; a null profile counts as
        /// not suspicious.
        /// </summary>
        public bool IsSuspicious => SuspicionProfile is { IsSuspicious: true };
        public bool TriggerVisualFeedback { get; set; }

        public void Assign(PlayerActor actor, IDetectableObject detectable)
        {
            Actor = actor;

            PreviousDetectableObject = DetectableObject;
            DetectableObject = detectable;

            HighlightMode = DetectableHighlightMode.NoHighlight;
            IsVisible = false;
            DisplayIcon = null;
            SuspicionProfile = null;
            TriggerVisualFeedback = false;
            ContextMessages.Clear();

            // Must stay last, so the detectable's values overwrite the defaults instead of being
            // cleared by them.
            detectable.UpdateDetectableObjectContextInfo(this);
        }
    }
}
