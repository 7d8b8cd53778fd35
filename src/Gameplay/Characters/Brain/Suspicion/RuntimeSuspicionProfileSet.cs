/*
 * Resolves the suspicion profile for each group, either by forwarding to a loaded
 * SuspicionProfileSet or from a private dictionary once overrides have been applied. Load and
 * Clear return it to forwarding mode. LoadOverrides merges another set, and the first entry it
 * actually changes copies the forwarded profiles into the dictionary, so the loaded set itself is
 * never modified.
 */
using System.Collections.Generic;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion
{
    public class RuntimeSuspicionProfileSet
    {
        private readonly Dictionary<SuspicionProfileGroup, SuspicionProfile> _profilesByGroup = new();

        private bool _customConfiguration;
        private SuspicionProfileSet _forwardTarget;

        public SuspicionProfile GetSuspicionProfile(SuspicionProfileGroup group)
        {
            // In forwarding mode the dictionary is ignored, including entries left from earlier
            // overrides.
            if (!_customConfiguration)
            {
                return _forwardTarget?.GetSuspicionProfile(group);
            }

            return _profilesByGroup.GetValueOrDefault(group);
        }

        public void Clear()
        {
            _customConfiguration = false;
            _forwardTarget = null;
        }

        public void Load(SuspicionProfileSet target)
        {
            _forwardTarget = target;
            _customConfiguration = false;
        }

        public void LoadOverrides(SuspicionProfileSet profileSet)
        {
            if (profileSet == null)
            {
                return;
            }

            // With nothing loaded, the override set is simply forwarded to.
            if (_forwardTarget == null && !_customConfiguration)
            {
                Load(profileSet);
            }
            else
            {
                foreach (var entry in profileSet.ProfilesByGroup)
                {
                    if (GetSuspicionProfile(entry.Key) is { } existingEntry)
                    {
                        // Only a strictly higher DetectionPriority wins: an existing priority of 2
                        // is replaced by an incoming 3, but stays against an incoming 2.
                        if (entry.Value.DetectionPriority > existingEntry.DetectionPriority)
                        {
                            AddEntryOverride(entry.Key, entry.Value);
                        }
                    }
                    else
                    {
                        AddEntryOverride(entry.Key, entry.Value);
                    }
                }
            }
        }

        private void AddEntryOverride(SuspicionProfileGroup group, SuspicionProfile profile)
        {
            // Every forwarded entry is copied before the first write, so untouched groups still
            // resolve the same way.
            if (_forwardTarget != null)
            {
                _profilesByGroup.Clear();

                foreach (var entry in _forwardTarget.ProfilesByGroup)
                {
                    _profilesByGroup.Add(entry.Key, entry.Value);
                }

                _forwardTarget = null;
                _customConfiguration = true;
            }

            _profilesByGroup[group] = profile;
        }
    }
}
