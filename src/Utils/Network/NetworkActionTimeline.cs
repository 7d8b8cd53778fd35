using System;
using System.Collections.Generic;

namespace Bralezo.Scripts.Utils.Network
{
    /// <summary>
    /// Runs actions at timeline times during network update and render ticks. Each list keeps its
    /// own last time, and skip actions cover jumps past an entry.
    /// </summary>
    public class NetworkActionTimeline
    {
        private readonly List<ActionTimelineEntry> _updateActions = new();
        private readonly List<ActionTimelineEntry> _renderActions = new();

        private float _lastUpdateTime;
        private float _lastRenderTime;

        #region Update Methods
        public NetworkActionTimeline OnUpdate(float timestamp, Action action)
        {
            // All overloads funnel into the entry builders below. The float passed in is the time
            // since the entry's start.
            return OnUpdate(timestamp, _ => action());
        }

        public NetworkActionTimeline OnUpdate(float start, float stop, Action action)
        {
            return OnUpdate(start, stop, _ => action());
        }

        public NetworkActionTimeline OnUpdate(float timestamp, Action<float> action)
        {
            return OnUpdate(timestamp, false, action);
        }

        public NetworkActionTimeline OnUpdate(float start, float stop, Action<float> action)
        {
            return OnUpdate(start, stop, false, action);
        }

        public NetworkActionTimeline OnUpdate(float timestamp, bool executeOnSkip, Action action)
        {
            return OnUpdate(timestamp, executeOnSkip, _ => action());
        }

        public NetworkActionTimeline OnUpdate(float start, float stop, bool executeOnSkip, Action action)
        {
            return OnUpdate(start, stop, executeOnSkip, _ => action());
        }

        public NetworkActionTimeline OnUpdate(float timestamp, bool executeOnSkip, Action<float> action)
        {
            // executeOnSkip makes the same action run when its time is jumped over.
            return OnUpdate(timestamp, action, executeOnSkip ? action : null);
        }

        public NetworkActionTimeline OnUpdate(float start, float stop, bool executeOnSkip, Action<float> action)
        {
            return OnUpdate(start, stop, action, executeOnSkip ? action : null);
        }

        public NetworkActionTimeline OnUpdate(float timestamp, Action action, Action<float> skipAction)
        {
            return OnUpdate(timestamp, _ => action(), skipAction);
        }

        public NetworkActionTimeline OnUpdate(float start, float stop, Action action, Action<float> skipAction)
        {
            return OnUpdate(start, stop, _ => action(), skipAction);
        }

        public NetworkActionTimeline OnUpdate(float timestamp, Action<float> action, Action<float> skipAction)
        {
            _updateActions.Add(new ActionTimelineEntry
            {
                Mode = ActionTimelineEntry.TimelineMode.Once,
                StartTimestamp = timestamp,
                Action = action,
                SkipAction = skipAction,
            });

            return this;
        }

        public NetworkActionTimeline OnUpdate(float start, float stop, Action<float> action, Action<float> skipAction)
        {
            _updateActions.Add(new ActionTimelineEntry
            {
                Mode = ActionTimelineEntry.TimelineMode.OnceBetween,
                StartTimestamp = start,
                EndTimestamp = stop,
                Action = action,
                SkipAction = skipAction,
            });

            return this;
        }
        
        /// <summary>
        /// Runs on every update tick inside the range. The skip action runs only if the range is
        /// already over before the tick.
        /// </summary>
        public NetworkActionTimeline OnUpdateRepeat(float startTimestamp, float stopTimestamp, Action action, Action<float> skipAction = null)
        {
            return OnUpdateRepeat(startTimestamp, stopTimestamp, _ => action(), skipAction);
        }
        
        public NetworkActionTimeline OnUpdateRepeat(float startTimestamp, float stopTimestamp, Action<float> action, Action<float> skipAction = null)
        {
            _updateActions.Add(new ActionTimelineEntry()
            {
                Mode = ActionTimelineEntry.TimelineMode.RepeatBetween,
                StartTimestamp = startTimestamp,
                EndTimestamp = stopTimestamp,
                Action = action,
                SkipAction = skipAction,
            });
            return this;
        }
        #endregion

        #region Render Methods
        public NetworkActionTimeline OnRender(float timestamp, Action action)
        {
            return OnRender(timestamp, _ => action());
        }

        public NetworkActionTimeline OnRender(float start, float stop, Action action)
        {
            return OnRender(start, stop, _ => action());
        }

        public NetworkActionTimeline OnRender(float timestamp, Action<float> action)
        {
            return OnRender(timestamp, false, action);
        }

        public NetworkActionTimeline OnRender(float start, float stop, Action<float> action)
        {
            return OnRender(start, stop, false, action);
        }

        public NetworkActionTimeline OnRender(float timestamp, bool executeOnSkip, Action action)
        {
            return OnRender(timestamp, executeOnSkip, _ => action());
        }

        public NetworkActionTimeline OnRender(float start, float stop, bool executeOnSkip, Action action)
        {
            return OnRender(start, stop, executeOnSkip, _ => action());
        }

        public NetworkActionTimeline OnRender(float timestamp, bool executeOnSkip, Action<float> action)
        {
            return OnRender(timestamp, action, executeOnSkip ? action : null);
        }

        public NetworkActionTimeline OnRender(float start, float stop, bool executeOnSkip, Action<float> action)
        {
            return OnRender(start, stop, action, executeOnSkip ? action : null);
        }

        public NetworkActionTimeline OnRender(float timestamp, Action action, Action<float> skipAction)
        {
            return OnRender(timestamp, _ => action(), skipAction);
        }

        public NetworkActionTimeline OnRender(float start, float stop, Action action, Action<float> skipAction)
        {
            return OnRender(start, stop, _ => action(), skipAction);
        }

        public NetworkActionTimeline OnRender(float timestamp, Action<float> action, Action<float> skipAction)
        {
            _renderActions.Add(new ActionTimelineEntry
            {
                Mode = ActionTimelineEntry.TimelineMode.Once,
                StartTimestamp = timestamp,
                Action = action,
                SkipAction = skipAction,
            });

            return this;
        }

        public NetworkActionTimeline OnRender(float start, float stop, Action<float> action, Action<float> skipAction)
        {
            _renderActions.Add(new ActionTimelineEntry
            {
                Mode = ActionTimelineEntry.TimelineMode.OnceBetween,
                StartTimestamp = start,
                EndTimestamp = stop,
                Action = action,
                SkipAction = skipAction,
            });

            return this;
        }
        #endregion

        /// <summary>
        /// Marks every entry pending again and moves both cursors. Entries before targetTime then
        /// count as skipped on the next tick.
        /// </summary>
        public void ResetToTime(float targetTime)
        {
            _lastUpdateTime = targetTime;
            _lastRenderTime = targetTime;
            
            foreach (var action in _updateActions)
            {
                action.ExecutedTime = -1f;
            }
            foreach (var action in _renderActions)
            {
                action.ExecutedTime = -1f;
            }
        }

        public void Update(float timestamp)
        {
            // Earlier timestamps are ignored, so going back needs ResetToTime.
            if (timestamp < _lastUpdateTime)
            {
                return;
            }
            
            foreach (var action in _updateActions)
            {
                action.Execute(_lastUpdateTime, timestamp);
            }

            _lastUpdateTime = timestamp;
        }

        public void Render(float timestamp)
        {
            if (timestamp < _lastRenderTime)
            {
                return;
            }
            
            foreach (var action in _renderActions)
            {
                action.Execute(_lastRenderTime, timestamp);
            }

            _lastRenderTime = timestamp;
        }

        private class ActionTimelineEntry
        {
            public enum TimelineMode
            {
                Once,
                OnceBetween,
                RepeatBetween,
            }
            
            public TimelineMode Mode;
            public float StartTimestamp;
            public float EndTimestamp;
            public Action<float> Action;
            public Action<float> SkipAction;

            public float ExecutedTime = -1f;
            public bool IsFinished => ExecutedTime >= 0f;

            /// <summary>
            /// previous is the last tick time and current is this tick. An entry is done once
            /// ExecutedTime is set to a non-negative value.
            /// </summary>
            public void Execute(float previous, float current)
            {
                if (IsFinished)
                {
                    return;
                }

                // Offset of this tick from the start, e.g. start 2.0 and tick 2.3 gives 0.3, also
                // passed to skip actions.
                var actionTime = current - StartTimestamp;

                switch (Mode)
                {
                    case TimelineMode.Once:
                    {
                        // Already past the start at the last tick, so the moment was missed and
                        // counts as skipped.
                        if (previous > StartTimestamp)
                        {
                            SkipAction?.Invoke(actionTime);
                            ExecutedTime = current;
                            return;
                        }
                        // previous exactly equal to the start matches neither branch, so that
                        // entry never runs.
                        if (previous < StartTimestamp && current >= StartTimestamp)
                        {
                            Action?.Invoke(actionTime);
                            ExecutedTime = current;
                            return;
                        }

                        break;
                    }

                    case TimelineMode.OnceBetween:
                    {
                        // Reaching or passing the end counts as skipped, even if no tick landed
                        // inside the range.
                        if (current >= EndTimestamp)
                        {
                            SkipAction?.Invoke(actionTime);
                            ExecutedTime = current;
                            return;
                        }
                        if (current >= StartTimestamp && current < EndTimestamp)
                        {
                            Action?.Invoke(actionTime);
                            ExecutedTime = current;
                            return;
                        }
                        break;
                    }
                    
                    case TimelineMode.RepeatBetween:
                    {
                        // Ticks that cross the end finish silently without a last call.
                        if (previous >= EndTimestamp)
                        {
                            SkipAction?.Invoke(actionTime);
                            ExecutedTime = current;
                            return;
                        }
                        if (previous < EndTimestamp && current >= EndTimestamp)
                        {
                            ExecutedTime = current;
                            return;
                        }
                        if (current >= StartTimestamp && current < EndTimestamp)
                        {
                            Action?.Invoke(actionTime);
                        }

                        break;
                    }

                }
            }
        }
    }
}
