// Stand-in for Unity's player loop (working). One call, RunFrame, runs one frame: pending scene loads,
// Start, the FixedUpdate steps with the physics step, the network ticks, Update, await continuations,
// coroutines, Invoke, LateUpdate, the network render, end-of-frame coroutines, then the deferred destroys.
// Messages (Awake, OnEnable, Start, Update, ...) are found by name on every MonoBehaviour and run in
// [DefaultExecutionOrder] order, then in creation order. Time advances by a fixed step, so a run is the
// same every time. The host and the tests both drive the game through RunFrame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// The simulated length of a frame, in seconds.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static MonoBehaviour[] s_sortedBehaviours;
        private static readonly List<MonoBehaviour> s_pendingStarts = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour Target, string Method, float Time)> s_invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<(Object Target, float Time)> s_destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly Dictionary<Type, int> s_executionOrders = new Dictionary<Type, int>();
        private static readonly EngineSynchronizationContext s_context = new EngineSynchronizationContext();
        private static int s_sequence;
        private static bool s_holdActivation;

        /// <summary>
        /// Raised after the FixedUpdate steps, before Update: the network ticks.
        /// </summary>
        public static event Action BeforeUpdate;

        /// <summary>
        /// Raised after LateUpdate: the network render.
        /// </summary>
        public static event Action AfterLateUpdate;

        /// <summary>
        /// Raised before the behaviours' Update: engine components that move on their own (navmesh agents).
        /// </summary>
        internal static event Action EngineUpdate;

        /// <summary>
        /// Raised at the start of Reset: engine parts with static state (the input devices) start over.
        /// </summary>
        internal static event Action Resetting;

        /// <summary>
        /// Set by Application.Quit; the host ends when it is set.
        /// </summary>
        public static bool QuitRequested { get; internal set; }

        public static void RunFrame()
        {
            SynchronizationContext.SetSynchronizationContext(s_context);
            int postedBeforeFrame = s_context.Count;
            Time.BeginFrame(FrameTime);

            SceneManager.CompletePendingLoads();
            RunPendingStarts();
            while (Time.BeginFixedStep())
            {
                SendToAll("FixedUpdate");
                Physics.Step();
            }

            Time.EndFixedSteps();
            Raise(BeforeUpdate);
            RunPendingStarts();
            Raise(EngineUpdate);
            SendToAll("Update");
            s_context.Pump(postedBeforeFrame);
            RunCoroutines(false);
            RunInvokes();
            SendToAll("LateUpdate");
            Raise(AfterLateUpdate);
            RunCoroutines(true);
            // Due destroys run last, after the end-of-frame coroutines; Unity finishes destroys
            // before rendering, so its WaitForEndOfFrame coroutines no longer see objects
            // destroyed earlier in the frame, while here they still do.
            RunDestroys();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame();
            }
        }

        /// <summary>
        /// Runs frames until the condition holds, at most maxFrames; returns whether it held.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 6000)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                RunFrame();
            }

            return condition();
        }

        /// <summary>
        /// Destroys every object, kept ones too, and starts again from scene 0 at time zero with the
        /// random sequence from its start (for tests).
        /// </summary>
        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (GameObject gameObject in GameObjects.Where(go => go.transform.parent == null).ToList())
            {
                DestroyNow(gameObject);
            }

            GameObjects.Clear();
            s_behaviours.Clear();
            s_sortedBehaviours = null;
            s_pendingStarts.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            s_context.Clear();
            BeforeUpdate = null;
            AfterLateUpdate = null;
            QuitRequested = false;
            Time.Reset();
            Random.Reset();
            SceneManager.Reset();
            Resources.UnloadAll();
            SynchronizationContext.SetSynchronizationContext(s_context);
        }

        /// <summary>
        /// Sends OnApplicationQuit to every behaviour, as the engine does before it closes.
        /// </summary>
        public static void SendApplicationQuit() => SendToAll("OnApplicationQuit", true);

        private static void Raise(Action action)
        {
            if (action == null)
            {
                return;
            }

            foreach (Action handler in action.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Register(Component component)
        {
            component.Sequence = ++s_sequence;
            if (component is MonoBehaviour behaviour)
            {
                s_behaviours.Add(behaviour);
                s_sortedBehaviours = null;
            }
        }

        internal static void Created(ScriptableObject scriptableObject)
        {
            Send(scriptableObject, "Awake");
            Send(scriptableObject, "OnEnable");
        }

        private static int ExecutionOrder(Type type)
        {
            if (!s_executionOrders.TryGetValue(type, out int order))
            {
                order = type.GetCustomAttribute<DefaultExecutionOrder>(false)?.order ?? 0;
                s_executionOrders[type] = order;
            }

            return order;
        }

        /// <summary>
        /// Behaviours of equal execution order run in creation order here; Unity gives no fixed
        /// order among them.
        /// </summary>
        private static IEnumerable<MonoBehaviour> Ordered(IEnumerable<MonoBehaviour> behaviours) =>
            behaviours.OrderBy(b => ExecutionOrder(b.GetType())).ThenBy(b => b.Sequence);

        private static MonoBehaviour[] SortedBehaviours()
        {
            if (s_sortedBehaviours == null)
            {
                s_behaviours.RemoveAll(b => b.IsDestroyed);
                s_sortedBehaviours = Ordered(s_behaviours).ToArray();
            }

            return s_sortedBehaviours;
        }

        private static void SendToAll(string message, bool includeNotStarted = false)
        {
            foreach (MonoBehaviour behaviour in SortedBehaviours())
            {
                if (!behaviour.IsDestroyed && (behaviour.Started || includeNotStarted) && behaviour.isActiveAndEnabled)
                {
                    Send(behaviour, message);
                }
            }
        }

        private static void RunPendingStarts()
        {
            while (s_pendingStarts.Count > 0)
            {
                List<MonoBehaviour> pending = Ordered(s_pendingStarts).ToList();
                s_pendingStarts.Clear();
                foreach (MonoBehaviour behaviour in pending)
                {
                    if (!behaviour.IsDestroyed && !behaviour.Started && behaviour.isActiveAndEnabled)
                    {
                        behaviour.Started = true;
                        Send(behaviour, "Start");
                    }
                }
            }
        }

        /// <summary>
        /// Brings a component's Awake/OnEnable/OnDisable up to date with its object's active state.
        /// </summary>
        internal static void RefreshActivation(Component component)
        {
            if (component.IsDestroyed || !(component is MonoBehaviour behaviour) || behaviour.gameObject.IsAsset)
            {
                return;
            }

            bool active = behaviour.gameObject.activeInHierarchy;
            if (active && !behaviour.Awakened)
            {
                behaviour.Awakened = true;
                Send(behaviour, "Awake");
                if (behaviour.IsDestroyed)
                {
                    return;
                }

                active = behaviour.gameObject.activeInHierarchy;
            }

            bool shouldBeEnabled = active && behaviour.enabled;
            if (shouldBeEnabled && !behaviour.OnEnableCalled)
            {
                behaviour.OnEnableCalled = true;
                if (!behaviour.Started)
                {
                    s_pendingStarts.Add(behaviour);
                }

                Send(behaviour, "OnEnable");
            }
            else if (!shouldBeEnabled && behaviour.OnEnableCalled)
            {
                behaviour.OnEnableCalled = false;
                Send(behaviour, "OnDisable");
                if (!behaviour.gameObject.activeInHierarchy)
                {
                    StopCoroutines(behaviour);
                }
            }
        }

        /// <summary>
        /// The same for a hierarchy: its behaviours in script execution order, then hierarchy order, as the
        /// engine wakes the objects of a scene or prefab that become active together.
        /// </summary>
        internal static void RefreshActivation(GameObject gameObject) => RefreshActivation(new[] { gameObject });

        private static void RefreshActivation(IEnumerable<GameObject> roots)
        {
            if (s_holdActivation)
            {
                return;
            }

            foreach (Component component in roots.SelectMany(root => root.SelfAndDescendants(true)).SelectMany(member => member.Components).ToList()
                         .OrderBy(component => component is MonoBehaviour ? ExecutionOrder(component.GetType()) : 0))
            {
                RefreshActivation(component);
            }
        }

        /// <summary>
        /// Makes the children of an inactive container (what a test lays out for a scene) the root objects of the open
        /// scene, and wakes them together, as the engine wakes the objects of a scene it loads.
        /// </summary>
        internal static void OpenAsScene(GameObject container)
        {
            List<GameObject> roots = container.transform.Cast<Transform>().Select(child => child.gameObject).ToList();
            s_holdActivation = true;
            try
            {
                roots.ForEach(root => root.transform.SetParent(null, true));
            }
            finally
            {
                s_holdActivation = false;
            }

            DestroyNow(container);
            RefreshActivation(roots);
        }

        internal static void ScheduleDestroy(Object target, float delay) => s_destroys.Add((target, Time.time + delay));

        private static void RunDestroys()
        {
            while (true)
            {
                List<(Object Target, float Time)> due = s_destroys.Where(d => d.Time <= Time.time).ToList();
                if (due.Count == 0)
                {
                    return;
                }

                s_destroys.RemoveAll(d => d.Time <= Time.time);
                foreach ((Object target, float _) in due)
                {
                    DestroyNow(target);
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target.IsDestroyed)
            {
                return;
            }

            switch (target)
            {
                case GameObject gameObject:
                    DestroyGameObject(gameObject);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component component:
                    DisableAndDestroy(component);
                    component.gameObject.Components.Remove(component);
                    component.IsDestroyed = true;
                    break;
                default:
                    if (target is ScriptableObject)
                    {
                        Send(target, "OnDisable");
                        Send(target, "OnDestroy");
                    }

                    target.IsDestroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject gameObject)
        {
            List<GameObject> members = gameObject.SelfAndDescendants(true).ToList();
            foreach (GameObject member in members)
            {
                foreach (Component component in member.Components.ToList())
                {
                    DisableAndDestroy(component);
                }
            }

            gameObject.transform.Detach();
            foreach (GameObject member in members)
            {
                member.IsDestroyed = true;
                foreach (Component component in member.Components)
                {
                    component.IsDestroyed = true;
                }

                GameObjects.Remove(member);
            }

            s_sortedBehaviours = null;
        }

        private static void DisableAndDestroy(Component component)
        {
            if (!(component is MonoBehaviour behaviour) || behaviour.IsDestroyed)
            {
                return;
            }

            if (behaviour.OnEnableCalled)
            {
                behaviour.OnEnableCalled = false;
                Send(behaviour, "OnDisable");
            }

            if (behaviour.Awakened)
            {
                behaviour.Awakened = false;
                Send(behaviour, "OnDestroy");
            }

            StopCoroutines(behaviour);
            s_sortedBehaviours = null;
        }

        #region Coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { Owner = owner };
            coroutine.Stack.Push(routine);
            s_coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine coroutine)
        {
            foreach (Coroutine running in s_coroutines)
            {
                if (running.Owner == owner && running == coroutine)
                {
                    running.Done = true;
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine running in s_coroutines)
            {
                if (ReferenceEquals(running.Owner, owner))
                {
                    running.Done = true;
                }
            }
        }

        /// <summary>
        /// Runs a coroutine to its next yield. A yielded IEnumerator (a custom yield instruction too) runs
        /// nested, and the outer one goes on when it ends.
        /// </summary>
        private static void Advance(Coroutine coroutine)
        {
            while (!coroutine.Done)
            {
                IEnumerator top = coroutine.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, coroutine.Owner);
                    coroutine.Done = true;
                    return;
                }

                if (!moved)
                {
                    coroutine.Stack.Pop();
                    coroutine.Done = coroutine.Stack.Count == 0;
                    continue;
                }

                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    coroutine.Stack.Push(nested);
                    continue;
                }

                coroutine.Waiting = current;
                coroutine.YieldFrame = Time.frameCount;
                coroutine.YieldTime = Time.time;
                return;
            }
        }

        private static bool IsReady(Coroutine coroutine, bool endOfFrame)
        {
            switch (coroutine.Waiting)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case WaitForSeconds wait:
                    return !endOfFrame && Time.frameCount > coroutine.YieldFrame && Time.time >= coroutine.YieldTime + wait.Seconds;
                case Coroutine other:
                    return !endOfFrame && other.Done;
                case AsyncOperation operation:
                    return !endOfFrame && operation.isDone;
                default:
                    // Any other yielded value resumes after the next frame's Update; Unity resumes
                    // a yielded WaitForFixedUpdate after the next fixed step instead, which this
                    // branch does not do.
                    return !endOfFrame && Time.frameCount > coroutine.YieldFrame;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in s_coroutines.ToList())
            {
                if (coroutine.Owner.IsDestroyed)
                {
                    coroutine.Done = true;
                }

                if (!coroutine.Done && IsReady(coroutine, endOfFrame))
                {
                    Advance(coroutine);
                }
            }

            s_coroutines.RemoveAll(c => c.Done);
        }

        internal static void Invoke(MonoBehaviour target, string methodName, float delay) =>
            s_invokes.Add((target, methodName, Time.time + delay));

        private static void RunInvokes()
        {
            List<(MonoBehaviour Target, string Method, float Time)> due = s_invokes.Where(i => i.Time <= Time.time).ToList();
            s_invokes.RemoveAll(i => i.Time <= Time.time);
            foreach ((MonoBehaviour target, string method, float _) in due)
            {
                if (!target.IsDestroyed && !Send(target, method))
                {
                    Debug.LogError($"Trying to Invoke method: {target.GetType().Name}.{method} couldn't be called.");
                }
            }
        }

        #endregion

        #region Messages

        /// <summary>
        /// Calls the method of that name and argument count on the target, if it has one (private ones and
        /// those of base classes too). An exception is logged, as the engine does, and the frame goes on.
        /// </summary>
        internal static bool Send(object target, string message, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), message, args.Length);
            if (method == null)
            {
                return false;
            }

            try
            {
                object result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                if (result is IEnumerator routine && target is MonoBehaviour behaviour)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
            }

            return true;
        }

        private static MethodInfo FindMethod(Type type, string name, int argumentCount)
        {
            if (s_methods.TryGetValue((type, name, argumentCount), out MethodInfo found))
            {
                return found;
            }

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type current = type; current != null && found == null; current = current.BaseType)
            {
                found = current.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argumentCount && !m.IsGenericMethodDefinition);
            }

            s_methods[(type, name, argumentCount)] = found;
            return found;
        }

        #endregion

        /// <summary>
        /// Runs await continuations on the main thread, once a frame: what was posted before a frame began
        /// runs in that frame.
        /// </summary>
        private sealed class EngineSynchronizationContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public int Count => _queue.Count;

            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

            /// <summary>
            /// Send runs the callback at once on the calling thread; Unity's context does so only
            /// on the main thread and, from another thread, queues the callback and blocks until
            /// the main thread has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            public void Pump(int count)
            {
                for (int i = 0; i < count && _queue.TryDequeue(out (SendOrPostCallback Callback, object State) item); i++)
                {
                    try
                    {
                        item.Callback(item.State);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            public void Clear()
            {
                while (_queue.TryDequeue(out _))
                {
                }
            }
        }
    }
}
