// Stand-in for GodspearP.GTween's LeanTween (working: tweens of values, local position/scale/rotation and canvas
// alpha, and delayed calls, advanced each frame on the player loop by a hidden runner object kept across
// scenes; cancel and isTweening by id or by object).
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GodspearP.GTween
{
    public static class LeanTween
    {
        private static readonly List<LTDescr> s_list = new List<LTDescr>();
        private static TweenRunner s_runner;

        /// <summary>
        /// The running tweens; none once the runner is gone (the player loop was reset).
        /// </summary>
        private static List<LTDescr> Tweens
        {
            get
            {
                if (s_runner == null)
                {
                    s_list.Clear();
                }

                return s_list;
            }
        }

        public static LTDescr value(float from, float to, float time) =>
            Add(new LTDescr(LTDescr.Kind.Value, null, new Vector3(from, 0f, 0f), new Vector3(to, 0f, 0f), time));

        public static LTDescr value(GameObject go, float from, float to, float time) =>
            Add(new LTDescr(LTDescr.Kind.Value, go, new Vector3(from, 0f, 0f), new Vector3(to, 0f, 0f), time));

        public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time) =>
            value(gameObject, from, to, time).setOnUpdate(callOnUpdate);

        public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) =>
            Add(new LTDescr(LTDescr.Kind.MoveLocal, gameObject, Vector3.zero, to, time));

        public static LTDescr moveLocalY(GameObject gameObject, float to, float time) =>
            Add(new LTDescr(LTDescr.Kind.MoveLocalY, gameObject, Vector3.zero, new Vector3(to, 0f, 0f), time));

        public static LTDescr scale(GameObject gameObject, Vector3 to, float time) =>
            Add(new LTDescr(LTDescr.Kind.Scale, gameObject, Vector3.zero, to, time));

        public static LTDescr scale(RectTransform rectTransform, Vector3 to, float time) => scale(rectTransform.gameObject, to, time);

        public static LTDescr scaleX(GameObject gameObject, float to, float time) =>
            Add(new LTDescr(LTDescr.Kind.ScaleX, gameObject, Vector3.zero, new Vector3(to, 0f, 0f), time));

        public static LTDescr scaleY(GameObject gameObject, float to, float time) =>
            Add(new LTDescr(LTDescr.Kind.ScaleY, gameObject, Vector3.zero, new Vector3(to, 0f, 0f), time));

        /// <summary>
        /// Turns the local rotation to the given euler angles, the short way round.
        /// </summary>
        public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) =>
            Add(new LTDescr(LTDescr.Kind.RotateLocal, gameObject, Vector3.zero, to, time));

        /// <summary>
        /// Turns the object by add degrees around a local axis.
        /// </summary>
        public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
        {
            var tween = new LTDescr(LTDescr.Kind.RotateAroundLocal, gameObject, Vector3.zero, new Vector3(add, 0f, 0f), time);
            tween.SetAxis(axis);
            return Add(tween);
        }

        public static LTDescr rotateAroundLocal(RectTransform rectTransform, Vector3 axis, float add, float time) =>
            rotateAroundLocal(rectTransform.gameObject, axis, add, time);

        public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time) =>
            Add(new LTDescr(LTDescr.Kind.AlphaCanvas, canvasGroup.gameObject, Vector3.zero, new Vector3(to, 0f, 0f), time) { CanvasGroup = canvasGroup });

        public static LTDescr delayedCall(float delayTime, Action callback) =>
            Add(new LTDescr(LTDescr.Kind.DelayedCall, null, Vector3.zero, Vector3.zero, delayTime)).setOnComplete(callback);

        public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback) =>
            Add(new LTDescr(LTDescr.Kind.DelayedCall, gameObject, Vector3.zero, Vector3.zero, delayTime)).setOnComplete(callback);

        /// <summary>
        /// Stops every tween on the object (its delayed calls too), without their onComplete.
        /// </summary>
        public static void cancel(GameObject gameObject)
        {
            foreach (LTDescr tween in Tweens.ToArray())
            {
                if (tween.HasTarget && ReferenceEquals(tween.Target, gameObject))
                {
                    Remove(tween);
                }
            }
        }

        public static void cancel(int id) => cancel(id, false);

        /// <summary>
        /// Stops the tween with that id if it still runs; its onComplete is called when asked for.
        /// </summary>
        public static void cancel(int id, bool callOnComplete)
        {
            LTDescr tween = Tweens.Find(t => t.Id == id);
            if (tween == null)
            {
                return;
            }

            Remove(tween);
            if (callOnComplete)
            {
                Complete(tween);
            }
        }

        /// <summary>
        /// Stops every tween whose id is listed (ids of tweens that have ended are ignored).
        /// </summary>
        public static void cancel(IEnumerable<int> ids)
        {
            foreach (int id in ids)
            {
                cancel(id, false);
            }
        }

        public static bool isTweening(int id) => Tweens.Exists(t => t.Id == id);

        public static bool isTweening(GameObject gameObject) =>
            Tweens.Exists(t => t.HasTarget && ReferenceEquals(t.Target, gameObject));

        private static LTDescr Add(LTDescr tween)
        {
            if (s_runner == null)
            {
                s_list.Clear();
                var runnerObject = new GameObject("GTween Runner");
                Object.DontDestroyOnLoad(runnerObject);
                s_runner = runnerObject.AddComponent<TweenRunner>();
            }

            Tweens.Add(tween);
            return tween;
        }

        private static void Remove(LTDescr tween)
        {
            tween.Removed = true;
            Tweens.Remove(tween);
        }

        private static void Complete(LTDescr tween)
        {
            try
            {
                tween.OnComplete?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// One frame: every tween that was running when the frame began takes a step. A tween whose object was
        /// destroyed is dropped without callbacks.
        /// </summary>
        internal static void Update()
        {
            foreach (LTDescr tween in Tweens.ToArray())
            {
                if (tween.Removed)
                {
                    continue;
                }

                if (tween.HasTarget && tween.Target == null)
                {
                    Remove(tween);
                    continue;
                }

                bool finished;
                try
                {
                    finished = tween.Step(tween.IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Remove(tween);
                    continue;
                }

                // A tween cancelled from its own onUpdate does not complete.
                if (finished && !tween.Removed)
                {
                    Remove(tween);
                    Complete(tween);
                }
            }
        }

        private sealed class TweenRunner : MonoBehaviour
        {
            private void Update() => LeanTween.Update();
        }
    }

    public static class LeanTweenExtensions
    {
        public static GameObject LeanCancel(this GameObject gameObject)
        {
            LeanTween.cancel(gameObject);
            return gameObject;
        }

        public static LTDescr LeanDelayedCall(this GameObject gameObject, float delayTime, Action callback) =>
            LeanTween.delayedCall(gameObject, delayTime, callback);

        public static LTDescr LeanMoveLocalY(this GameObject gameObject, float to, float time) => LeanTween.moveLocalY(gameObject, to, time);

        public static LTDescr LeanRotateAroundLocal(this GameObject gameObject, Vector3 axis, float add, float time) =>
            LeanTween.rotateAroundLocal(gameObject, axis, add, time);

        public static LTDescr LeanScale(this GameObject gameObject, Vector3 to, float time) => LeanTween.scale(gameObject, to, time);

        public static LTDescr LeanScaleY(this GameObject gameObject, float to, float time) => LeanTween.scaleY(gameObject, to, time);
    }
}

namespace GTween.Couplings
{
    // Imported by src; no type of it is used.
    internal static class NamespacePlaceholder
    {
    }
}
