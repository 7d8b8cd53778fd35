/*
 * Picks the world point an actor should look at from prioritized sources. Callers claim one source
 * per priority through GetLookAtSource or the Set and Clear helpers. Head sources and eye sources
 * are kept in two separate lists, each sorted highest priority first. GetLookAtTarget uses the
 * first enabled source. If that source has no target, or no source is enabled, eye queries fall
 * back to the head list, and head queries fall back to a default source built in Awake. A
 * direction source yields the point one unit along its target's forward axis.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.LookAt
{
    public class CompositeLookAtSource : MonoBehaviour, IActorLookAtTargetProvider
    {
        [SerializeField]
        [Tooltip("Default target to look at.")]
        private Transform _defaultTarget;

        [SerializeField]
        [Tooltip("True if the default target represents a look direction instead of a look at point.")]
        private bool _isDirectionTarget;

        /// <summary>
        /// Kept sorted by descending priority, so the first enabled entry is the one that wins.
        /// </summary>
        private readonly List<ILookAtSource> _sources = new List<ILookAtSource>();
        private readonly List<ILookAtSource> _eyesSources = new List<ILookAtSource>();

        private ILookAtSource _defaultSource;

        private void Awake()
        {
            // The default source is never added to either list, so it is only reached through the
            // fallbacks. Awake must run before any GetLookAtTarget call.
            _defaultSource = new InternalLookAtSource(int.MinValue);
            _defaultSource.SetTarget(_defaultTarget, _isDirectionTarget);
        }

        /// <summary>
        /// Example: a direction target at (0,1,0) facing (0,0,1) gives the point (0,1,1).
        /// </summary>
        public Vector3 GetLookAtTarget(bool eyesLookAt = false)
        {
            var source = GetMostRelevantLookAtSource(eyesLookAt);

            if (!source.IsDirectionTarget)
            {
                return source.Target.position;
            }

            return source.Target.position + source.Target.forward;
        }

        private ILookAtSource GetMostRelevantLookAtSource(bool eyesLookAt)
        {
            var sources = eyesLookAt ? _eyesSources : _sources;

            foreach (var source in sources)
            {
                if (source.IsEnabled)
                {
                    // The first enabled source decides, even when its Target is null. In that case
                    // lower priorities in the same list are not tried; eyes drop to the head list
                    // and the head drops to the default.
                    return source.Target != null ? source : (eyesLookAt ? GetMostRelevantLookAtSource(false) : _defaultSource);
                }
            }

            return eyesLookAt ? GetMostRelevantLookAtSource(false) : _defaultSource;
        }

        public ILookAtSource GetLookAtSource(int priority, bool eyesLookAt = false)
        {
            var sources = eyesLookAt ? _eyesSources : _sources;

            // There is at most one source per priority in each list, so repeated calls with the
            // same priority return the same object.
            var lookAtSource = sources.FirstOrDefault(s => s.Priority == priority);

            if (lookAtSource == null)
            {
                lookAtSource = new InternalLookAtSource(priority);
                sources.Add(lookAtSource);
                // Example: adding 500 to a list holding 0 gives the order [500, 0].
                sources.Sort((l, r) => r.Priority.CompareTo(l.Priority));
            }

            return lookAtSource;
        }

        public void SetLookAt(Transform target, int priority = 0)
        {
            GetLookAtSource(priority).SetTarget(target);
        }

        public void SetLookInDirection(Transform direction, int priority = 0)
        {
            GetLookAtSource(priority).SetDirectionTarget(direction);
        }

        public void ClearLookAt(int priority = 0)
        {
            GetLookAtSource(priority).Clear();
        }

        private void OnDrawGizmosSelected()
        {
            // The default source only exists after Awake, so gizmos are drawn only while playing.
            if (!Application.isPlaying)
            {
                return;
            }

            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(GetLookAtTarget(), 0.1f);
        }
    }
}
