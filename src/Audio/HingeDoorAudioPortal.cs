/*
 * Reads the angle of one or two HingeJoint leaves each frame, turns each angle into a 0-to-1
 * openness and pushes the combined value to an AudioPortal. Each leaf's travel from its closed
 * angle is reduced by a dead zone, scaled to the usable open range, passed through an animation
 * curve and clamped. Two leaves are combined by average or by maximum. When an input or a curve
 * result is not finite, the previous openness is kept and a warning is logged. A flag and a
 * five-second timer hold back repeat warnings.
 */
using UnityEngine;

namespace Bralezo.Scripts.Audio
{
    /// <summary>
    /// Converts a hinge door angle into AudioPortal openness.
    /// This component does not move the door or expose an Inspector button.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(HingeJoint))]
    public sealed class HingeDoorAudioPortal : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField]
        [Tooltip("The primary HingeJoint controlling this door.")]
        private HingeJoint _hinge;

        [SerializeField]
        [Tooltip("Optional second door leaf. Leave empty for a single door.")]
        private HingeJoint _secondaryHinge;

        [SerializeField]
        [Tooltip(
                "The acoustic portal controlled by this door. "
                + "It may be on a different GameObject."
        )]
        private AudioPortal _portal;

        [Header("Angle Mapping")]
        [SerializeField]
        [Tooltip("HingeJoint angle considered completely closed. Usually zero.")]
        private float _closedAngle = 0f;

        [SerializeField]
        [Min(0.1f)]
        [Tooltip(
                "Angular distance from Closed Angle considered completely open."
        )]
        private float _fullyOpenAngle = 90f;

        [SerializeField]
        [Min(0f)]
        [Tooltip(
                "Movement around the closed angle that still counts as closed."
        )]
        private float _closedAngleDeadZone = 1f;

        [SerializeField]
        [Tooltip(
                "Closed HingeJoint angle of the optional second door leaf."
        )]
        private float _secondaryClosedAngle = 0f;

        [SerializeField]
        [Tooltip(
                "Converts normalized door angle into portal openness."
        )]
        private AnimationCurve _opennessCurve = AnimationCurve.Linear(
            0f,
            0f,
            1f,
            1f
        );

        [Header("Double Door")]
        [SerializeField]
        [Tooltip(
                "Average treats each leaf as half the opening area. "
                + "Maximum treats either fully open leaf as a fully open portal."
        )]
        private DoorLeafOpennessCombination _doubleDoorCombination;

        #endregion

        #region Properties

        /// <summary>
        /// Holds the last combined openness written to the portal. From Awake until the first good
        /// reading, it holds the portal's own value, and it is the value kept when a reading fails.
        /// </summary>
        public float CurrentOpenness { get; private set; }

        /// <summary>
        /// True only when no warning is outstanding since the last successful update and five
        /// unscaled seconds have passed since the last warning. A door stuck in a bad state
        /// therefore logs once, not every frame.
        /// </summary>
        private bool CanReportInvalidOpenness =>
            !_hasWarnedAboutInvalidOpenness
            && Time.unscaledTime >= _nextInvalidOpennessWarningTime;

        private bool _hasWarnedAboutInvalidOpenness;

        private float _nextInvalidOpennessWarningTime;

        #endregion

        #region Unity Methods

        private void Reset()
        {
            // Runs in the editor when the component is added or reset, and takes both references
            // from this GameObject; a portal on another object must be assigned by hand.
            _hinge = GetComponent<HingeJoint>();
            _portal = GetComponent<AudioPortal>();
        }

        private void Awake()
        {
            if (_hinge == null)
            {
                _hinge = GetComponent<HingeJoint>();
            }

            // Start from the portal's current openness so an invalid first
            // reading keeps a sensible value.
            if (_portal != null)
            {
                CurrentOpenness = _portal.Openness;
            }

            // An immediate update makes the portal match the door before the first frame.
            UpdatePortalOpenness();
        }

        private void LateUpdate()
        {
            // Polls with no change detection, so SetOpenness is called every frame even while the
            // door is still.
            UpdatePortalOpenness();
        }

        #endregion

        #region Helpers

        public void UpdatePortalOpenness()
        {
            if (_hinge == null || _portal == null)
            {
                return;
            }

            if (!TryGetLeafOpenness(
                    _hinge,
                    _closedAngle,
                    out float firstLeafOpenness,
                    out string reason
            ))
            {
                // Returning before SetOpenness leaves the portal at its last value. A bad second
                // leaf likewise discards a good first-leaf reading.
                ReportInvalidOpenness(reason);
                return;
            }

            if (_secondaryHinge == null)
            {
                CurrentOpenness = firstLeafOpenness;
            }
            else
            {
                if (!TryGetLeafOpenness(
                        _secondaryHinge,
                        _secondaryClosedAngle,
                        out float secondLeafOpenness,
                        out reason
                ))
                {
                    ReportInvalidOpenness(reason);
                    return;
                }

                // Example with leaves at 0.5 and 1: Maximum gives 1, and any other combination
                // value gives the average, 0.75.
                CurrentOpenness = _doubleDoorCombination
                                  == DoorLeafOpennessCombination.Maximum
                    ? Mathf.Max(firstLeafOpenness, secondLeafOpenness)
                    : (firstLeafOpenness + secondLeafOpenness) * 0.5f;
            }

            _portal.SetOpenness(CurrentOpenness);
            // Only a complete successful update clears the flag, which lets a later failure be
            // reported again once the timer allows.
            _hasWarnedAboutInvalidOpenness = false;
        }

        private bool TryGetLeafOpenness(
                HingeJoint hinge,
                float closedAngle,
                out float openness,
                out string reason
        )
        {
            // Out parameters must be set on every return path. The reason stays null when
            // reporting is held back, which also skips building the string.
            openness = 0f;
            reason = null;

            float hingeAngle = hinge.angle;

            if (!AudioPortal.IsFinite(hingeAngle)
                || !AudioPortal.IsFinite(closedAngle)
                || !AudioPortal.IsFinite(_fullyOpenAngle)
                || !AudioPortal.IsFinite(_closedAngleDeadZone)
            )
            {
                if (CanReportInvalidOpenness)
                {
                    reason = $"Hinge '{hinge.name}' angle={hingeAngle}, "
                             + $"closed angle={closedAngle}, "
                             + $"open angle={_fullyOpenAngle}, "
                             + $"dead zone={_closedAngleDeadZone}.";
                }

                return false;
            }

            // DeltaAngle wraps the difference into -180..180, and Abs makes a swing either way
            // count the same. Closed 350 with angle 10 gives 20 degrees of travel; closed 0 with
            // angle -45 gives 45.
            float travelFromClosed = Mathf.Abs(
                Mathf.DeltaAngle(closedAngle, hingeAngle)
            );

            // Travel inside the dead zone becomes 0, so small jitter around the closed angle reads
            // as fully closed.
            float travelAfterDeadZone = Mathf.Max(
                0f,
                travelFromClosed - _closedAngleDeadZone
            );

            // The open range is measured past the dead zone and floored at 0.1 to keep the divisor
            // positive. If the dead zone reaches the fully open angle, any travel past the dead
            // zone reads as nearly fully open.
            float usableTravel = Mathf.Max(
                0.1f,
                _fullyOpenAngle - _closedAngleDeadZone
            );

            // Example: closed 0, angle -45, dead zone 1 and fully open 90 give 44 / 89 ≈ 0.494,
            // which the default linear curve returns unchanged.
            float normalizedAngle = Mathf.Clamp01(
                travelAfterDeadZone / usableTravel
            );

            float mappedOpenness = _opennessCurve != null
                ? _opennessCurve.Evaluate(normalizedAngle)
                : normalizedAngle;

            // A non-finite curve result is rejected like a bad angle rather than clamped.
            if (!AudioPortal.IsFinite(mappedOpenness))
            {
                if (CanReportInvalidOpenness)
                {
                    reason = $"Openness curve returned {mappedOpenness} for hinge "
                             + $"'{hinge.name}' angle={hingeAngle}, "
                             + $"normalized={normalizedAngle}.";
                }

                return false;
            }

            // Curve output outside 0..1 is clamped, so an overshooting curve cannot push the
            // portal past fully open or below closed.
            openness = Mathf.Clamp01(mappedOpenness);
            return true;
        }

        private void ReportInvalidOpenness(string reason)
        {
            if (!CanReportInvalidOpenness)
            {
                return;
            }

            _hasWarnedAboutInvalidOpenness = true;
            // Unscaled time keeps the five-second limit running while the game is paused or
            // slowed.
            _nextInvalidOpennessWarningTime = Time.unscaledTime + 5f;

            Debug.LogWarning(
                $"{name}: Invalid audio door openness. {reason} "
                + $"Keeping openness {CurrentOpenness} for portal "
                + $"'{_portal.name}'.",
                this
            );
        }

        #endregion
    }
}
