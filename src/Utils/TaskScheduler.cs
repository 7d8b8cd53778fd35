using System;
using System.Collections;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    /// <summary>
    /// Simple task scheduler used to schedule tasks to run at various points of Unity's main game loop.
    /// </summary>
    public class TaskScheduler : SimulationBehaviour, IPlayerJoined
    {
        /// <summary>
        /// Reference to the task scheduler game object. Does not need to be set, will be set on local player joined
        /// callback. Static functions will work only after local player has joined.
        /// </summary>
        private static TaskScheduler _instance;

        private readonly Queue<ScheduledTask> _lateUpdateTasks = new();
        private readonly Queue<ScheduledTask> _networkUpdateTasks = new();
        private readonly Queue<ScheduledTask> _endOfFrameTasks = new();
        private readonly Dictionary<TaskID, ScheduledTask> _activeTasks = new();
        private readonly WaitForEndOfFrame _waitForEndOfFrame = new();

        /// <summary>
        /// IDs start at 1 because 0 is TaskID.Invalid; they only increase, so a stopped ID is never
        /// handed out again until the uint counter wraps.
        /// </summary>
        private TaskID _nextAvailableID = (TaskID)1;
        private Coroutine _endOfFrameUpdate;

        // We could use INetworkRunnerCallbacks, but this takes advantage of dependency injection that Fusion uses
        // internally to inject this game object into the runner components to reduce game object clutter
        void IPlayerJoined.PlayerJoined(PlayerRef player)
        {
            // Fusion calls this for every joining player; only the local join registers the
            // instance. Before that, _instance is null and the static Schedule methods throw.
            if (player != Runner.LocalPlayer)
            {
                return;
            }

            if (_instance == null)
            {
                _instance = this;
                return;
            }

            if (_instance != this)
            {
                // A second scheduler on the same local join is removed so queued tasks are not
                // split between two instances.
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// A task to run during Unity's LateUpdate function. Will be executed at the next LateUpdate call.
        /// Equivalent to calling StartCoroutine(DoInLateUpdate()) with Coroutine that would only have LateUpdate wait
        /// and immediately run task afterwards.
        /// </summary>
        /// <param name="task">Function to call.</param>
        /// <param name="repeat">Repeat task until canceled by StopTask.</param>
        /// <returns>Task ID to potentially stop this task.</returns>
        public static TaskID ScheduleLateUpdate(Action task, bool repeat = false)
        {
            return _instance.ScheduleLateUpdateInternal(task, repeat);
        }

        private TaskID ScheduleLateUpdateInternal(Action task, bool repeat)
        {
            ScheduledTask scheduledTask = CreateScheduledTask(task, repeat);
            _lateUpdateTasks.Enqueue(scheduledTask);

            return scheduledTask.ID;
        }

        /// <summary>
        /// A task to run during FixedUpdateNetwork. Will be executed at the next FixedUpdateNetwork call.
        /// Equivalent to calling StartCoroutine(DoInNetUpdate()) with Coroutine that would only have FixedUpdateNetwork
        /// wait and immediately run task afterwards. 
        /// </summary>
        /// <param name="task">Function to call.</param>
        /// <param name="repeat">Repeat task until canceled by StopTask.</param>
        /// <returns>Task ID to potentially stop this task.</returns>
        public static TaskID ScheduleNetworkUpdate(Action task, bool repeat = false)
        {
            return _instance.ScheduleNetworkUpdateInternal(task, repeat);
        }
    
        private TaskID ScheduleNetworkUpdateInternal(Action task, bool repeat)
        {
            ScheduledTask scheduledTask = CreateScheduledTask(task, repeat);
            _networkUpdateTasks.Enqueue(scheduledTask);

            return scheduledTask.ID;
        }

        /// <summary>
        /// A task to run at the end of the current frame. Note that a frame can have multiple tasks.
        /// Equivalent to calling StartCoroutine(DoInEndOfFrame()) Coroutine that would only have WaitForEndOfFrame and
        /// task after it.
        /// </summary>
        /// <param name="task">Function to call.</param>
        /// <param name="repeat">Repeat task until canceled by StopTask.</param>
        /// <returns>Task ID to potentially stop this task.</returns>
        public static TaskID ScheduleEndOfFrame(Action task, bool repeat = false)
        {
            return _instance.ScheduleEndOfFrameInternal(task, repeat);
        }

        private TaskID ScheduleEndOfFrameInternal(Action task, bool repeat)
        {
            ScheduledTask scheduledTask = CreateScheduledTask(task, repeat);
            _endOfFrameTasks.Enqueue(scheduledTask);

            // The coroutine is started lazily and ends itself once the queue drains, so one is
            // running only while end-of-frame work is pending.
            if (_endOfFrameUpdate == null)
            {
                _endOfFrameUpdate = StartCoroutine(EndOfFrameUpdate());
            }

            return scheduledTask.ID;
        }

        /// <summary>
        /// Marks the TaskID as invalid and no longer valid. This method does not assume task is currently registered
        /// so will not fail if id is no longer valid.
        /// Since TaskIDs are unique and not reused they do not affect any other task when invalidated.
        /// </summary>
        /// <param name="id">TaskID to invalidate. Will be set to Invalid ID.</param>
        public static void StopTask(ref TaskID id)
        {
            // Stopping only removes the ID from _activeTasks; the queued entry stays until its
            // turn and is then dropped by RunAllTasksInQueue.
            _instance._activeTasks.Remove(id);
            id = TaskID.Invalid;
        }

        public enum TaskID : uint
        {
            Invalid = 0U
        }

        private ScheduledTask CreateScheduledTask(Action task, bool repeat)
        {
            ScheduledTask scheduledTask = new() { Task = task, ID = _nextAvailableID, Repeat = repeat };
            _nextAvailableID = (TaskID)((uint)_nextAvailableID + 1);

            _activeTasks.Add(scheduledTask.ID, scheduledTask);
            return scheduledTask;
        }

        private void OnDestroy()
        {
            // just in case the InternalOnDestroy from IFixedUpdateNetworkCallbacks isn't called 
            NetworkBehaviourUtils.InternalOnDestroy(this);

            if (_endOfFrameUpdate != null)
            {
                StopCoroutine(_endOfFrameUpdate);
            }

            if (_instance == this)
            {
                _instance = null;
            }
        }

        private void LateUpdate()
        {
            RunAllTasksInQueue(_lateUpdateTasks);
        }

        public override void FixedUpdateNetwork()
        {
            // only tick in forward; resims will not run tasks again since it does not recreate tasks history. 
            if (Runner.IsForward)
            {
                RunAllTasksInQueue(_networkUpdateTasks);
            }
        }

        private IEnumerator EndOfFrameUpdate()
        {
            do
            {
                yield return _waitForEndOfFrame;
                RunAllTasksInQueue(_endOfFrameTasks);

                // continue to process tasks while tasks have been added to queue in the current end of frame
            } while (_endOfFrameTasks.Count > 0);

            _endOfFrameUpdate = null;
        }

        private void RunAllTasksInQueue(Queue<ScheduledTask> queue)
        {
            // The count is taken before the loop, so repeating tasks and tasks queued by a running
            // task wait for the next call instead of looping forever. With 3 queued and one
            // repeating, that one is back in the queue after the 3 runs.
            for (int i = 0, size = queue.Count; i < size; ++i)
            {
                ScheduledTask task = queue.Dequeue();
                // A task removed by StopTask is dequeued and dropped without running.
                if (_activeTasks.ContainsKey(task.ID)) // check if task wasn't canceled
                {
                    task.Task?.Invoke(); // call task

                    if (task.Repeat)
                    {
                        queue.Enqueue(task);
                    }
                    else
                    {
                        _activeTasks.Remove(task.ID);
                    }
                }
            }
        }

        private struct ScheduledTask
        {
            public Action Task;
            public TaskID ID;
            public bool Repeat;
        }
    }
}
