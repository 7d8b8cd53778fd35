/*
 * Drives a UI element through state assets: each state maps to a UnityEvent that runs when the
 * state is applied, and transition events run when moving between states. A state can be chosen by
 * asset, int, enum (converted to int) or bool (0 or 1). The int forms resolve to the first event
 * entry whose state has that EnumValue. Re-applying the current state is skipped unless
 * forceRefresh is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Theme
{
    public class UiStateHandler : MonoBehaviour
    {
        public List<UiStateEventEntry> Events =>
            _events;


        [SerializeField] private List<UiStateEventEntry> _events = new List<UiStateEventEntry>();
        [Space]
        [SerializeField] private List<UiStateTransitionEntry> _transitions = new List<UiStateTransitionEntry>();
        /// <summary>
        /// Null until a state is first applied, and set only when a matching event entry exists.
        /// </summary>
        public UiStateId CurrentState { get; private set; }

        public void ApplyState(UiStateId stateId)
        {
            ApplyState(stateId, false);
        }

        public void ApplyState(Enum enumValue)
        {
            ApplyState(enumValue, false);
        }

        /// <summary>
        /// False maps to 0 and true to 1, so bool use needs state assets with EnumValue 0 and 1.
        /// </summary>
        public void ApplyState(bool active)
        {
            ApplyState(active ? 1 : 0);
        }

        public void ApplyState(Enum enumValue, bool forceRefresh)
        {
            ApplyState(Convert.ToInt32(enumValue), forceRefresh);
        }

        public void ApplyState(int enumValue)
        {
            ApplyState(enumValue, false);
        }

        public bool IsInState(bool active)
        {
            return IsInState(active ? 1 : 0);
        }

        public bool IsInState(int enumValue)
        {
            // A null CurrentState never equals an int, so before the first apply this returns
            // false for every value.
            return enumValue == CurrentState?.EnumValue;
        }

        public void ApplyState(int enumValue, bool forceRefresh)
        {
            if (!forceRefresh && enumValue == CurrentState?.EnumValue)
            {
                return;
            }

            UiStateId id = FindStateId(enumValue);
            // An int with no matching entry is ignored, and the state stays the same.
            if (id != null) ApplyState(id, forceRefresh);
        }


        public void ApplyState(UiStateId newStateId, bool forceRefresh)
        {
            if (!forceRefresh && newStateId == CurrentState)
            {
                return;
            }

            // The transition runs before the entry search, so it fires even when newStateId has no
            // event entry and CurrentState doesn't change. With forceRefresh on the same state, no
            // transition runs but the state's event runs again.
            CallTransition(CurrentState, newStateId);

            foreach (UiStateEventEntry entry in _events)
                if (entry.StateId == newStateId)
                {
                    CurrentState = entry.StateId;
                    entry.Apply();
                    return;
                }
        }

        /// <summary>
        /// Duplicate entries matter because lookups stop at the first match, which leaves later
        /// entries for the same state unreachable.
        /// </summary>
        private void OnValidate()
        {
            foreach (var group in _events.GroupBy(e => e.StateId).Where(g => g.Count() > 1))
                Debug.LogError($"StateId is added more than once: {group.Key}", this);
        }

        /// <summary>
        /// The first matching entry in list order wins, and a null From or To acts as a wildcard.
        /// With the entries [null→B, A→B], moving from A to B runs only the first entry.
        /// </summary>
        private void CallTransition(UiStateId from, UiStateId to)
        {
            if (from == to)
            {
                return;
            }

            foreach (UiStateTransitionEntry entry in _transitions)
            {
                if (from == entry.FromState || entry.FromState == null)
                {
                    if (to == entry.ToState || entry.ToState == null)
                    {
                        entry.Apply();
                        return;
                    }
                }
            }
        }

        private UiStateId FindStateId(int enumValue)
        {
            foreach (UiStateEventEntry entry in _events)
            {
                if (entry.StateId.EnumValue == enumValue)
                {
                    return entry.StateId;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs a state's event without changing CurrentState or running any transition.
        /// </summary>
        public void CallStateEvents(UiStateId stateId)
        {
            foreach (UiStateEventEntry entry in _events)
                if (entry.StateId == stateId)
                {
                    entry.Apply();
                    return;
                }
        }

        [Serializable]
        public class UiStateEventEntry
        {
            public UiStateId StateId;
            public UnityEvent Event;

            public void Apply()
            {
                Event?.Invoke();
            }
        }

        [Serializable]
        public class UiStateTransitionEntry
        {
            public UiStateId FromState;
            public UiStateId ToState;

            public UnityEvent OnTransition;

            public void Apply()
            {
                OnTransition?.Invoke();
            }
        }
    }
}
