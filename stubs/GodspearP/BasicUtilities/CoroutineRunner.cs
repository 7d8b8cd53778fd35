// Stand-in for GodspearP.BasicUtilities' CoroutineRunner (working: runs coroutines for code that is no
// MonoBehaviour on a hidden object kept across scenes, and cancels them by id).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GodspearP.BasicUtilities
{
    public static class CoroutineRunner
    {
        private static readonly Dictionary<int, Coroutine> s_running = new Dictionary<int, Coroutine>();
        private static RunnerBehaviour s_runner;
        private static int s_nextId;

        /// <summary>
        /// Starts the routine; returns its id (never 0).
        /// </summary>
        public static int StartCoroutine(IEnumerator routine)
        {
            if (s_runner == null)
            {
                s_running.Clear();
                var gameObject = new GameObject("CoroutineRunner");
                Object.DontDestroyOnLoad(gameObject);
                s_runner = gameObject.AddComponent<RunnerBehaviour>();
            }

            int id = ++s_nextId;
            s_running[id] = s_runner.StartCoroutine(Run(id, routine));
            return id;
        }

        /// <summary>
        /// Stops the coroutine with that id, if it still runs, and sets the id to 0.
        /// </summary>
        public static void Cancel(ref int id)
        {
            if (id != 0 && s_running.TryGetValue(id, out Coroutine coroutine))
            {
                s_running.Remove(id);
                if (s_runner != null && coroutine != null)
                {
                    s_runner.StopCoroutine(coroutine);
                }
            }

            id = 0;
        }

        private static IEnumerator Run(int id, IEnumerator routine)
        {
            yield return routine;
            s_running.Remove(id);
        }

        private sealed class RunnerBehaviour : MonoBehaviour
        {
        }
    }
}
