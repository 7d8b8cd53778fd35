/*
 * Animates a page turn by swapping the sprite of one Image through a list of frames, forward or
 * backward. A linear LeanTween value tween on unscaled time drives the swaps. Play collects the
 * non-null frames, starts the tween, calls onReveal once partway through and calls onComplete at
 * the end. StopAndReset cancels a running tween and restores the idle sprite, and OnDisable calls
 * it. _tweenId also serves as the playing flag, with -1 meaning idle.
 */
using System;
using System.Collections.Generic;
using GodspearP.GTween;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.UI
{
    /// <summary>Plays an open-book sheet change using one UI image object.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(requiredComponent: typeof(Image))]
    public class GuideBookPageFlip : MonoBehaviour
    {
        [SerializeField]
        [Tooltip(tooltip: "Frames in forward order. Remove entries to use fewer frames; empty entries are skipped.")]
        private Sprite?[] _frames = Array.Empty<Sprite?>();

        [SerializeField]
        [Min(min: 1f)]
        private float _framesPerSecond = 30f;

        [SerializeField]
        [Tooltip(tooltip: "The open-book image shown between page turns.")]
        private Sprite? _idleSprite;

        /// <summary>
        /// Buffer that is cleared and refilled on every Play, so edits to _frames take effect on
        /// the next turn.
        /// </summary>
        private readonly List<Sprite> _playbackFrames = new();
        private int _tweenId = -1;
        private Image? _image;

        /// <summary>Gets whether an animation is currently playing.</summary>
        public bool IsPlaying => this._tweenId >= 0;

        private void Awake()
        {
            this._image = this.GetComponent<Image>();

            if (this._idleSprite == null)
            {
                // With no idle sprite assigned, the sprite the Image starts with becomes the
                // open-book image.
                this._idleSprite = this._image.sprite;
            }
        }

        /// <summary>Plays every valid frame once; reverse starts at the last frame and finishes on the first.</summary>
        public void Play(bool reverse, Action? onComplete, float revealTime = 1f, Action? onReveal = null)
        {
            // Any running animation is stopped before the frame list is rebuilt.
            this.StopAndReset();
            this._playbackFrames.Clear();

            foreach (Sprite? frame in this._frames)
            {
                if (frame != null)
                {
                    this._playbackFrames.Add(item: frame);
                }
            }

            // With no usable frames, or with the object inactive, both callbacks run synchronously
            // in reveal-then-complete order, so callers waiting on them still proceed.
            if (this._playbackFrames.Count == 0 || !this.isActiveAndEnabled)
            {
                onReveal?.Invoke();
                onComplete?.Invoke();

                return;
            }

            int frameCount = this._playbackFrames.Count;
            // Reveal point in frame units; for example, 12 frames with revealTime 0.85 gives 10.2,
            // reached during the eleventh frame.
            float revealAt = frameCount * Mathf.Clamp01(value: revealTime);
            bool hasRevealed = false;
            this._image.sprite = this._playbackFrames[reverse ? frameCount - 1 : 0];

            // The tween runs from 0 to frameCount at the given rate, so 12 frames at 30 fps take
            // 0.4 s. The Max keeps the divisor at least 1.
            this._tweenId = LeanTween.value(go: this.gameObject,
                                            from: 0f,
                                            to: frameCount,
                                            time: frameCount / Mathf.Max(a: 1f, b: this._framesPerSecond))
                                     .setEase(easeType: LeanTweenType.linear)
                                     .setIgnoreTimeScale(useUnScaledTime: true)
                                     .setOnUpdate(value =>
                                      {
                                          // The tween's final value equals frameCount, so the
                                          // index is clamped: with 12 frames, a value of 12 still
                                          // shows index 11.
                                          int index = Mathf.Min(a: Mathf.FloorToInt(f: value), b: frameCount - 1);
                                          Sprite nextFrame = this._playbackFrames[reverse ? frameCount - 1 - index : index];

                                          if (this._image.sprite != nextFrame)
                                          {
                                              this._image.sprite = nextFrame;
                                          }

                                          // The flag makes onReveal fire only once, however many
                                          // updates pass the reveal point.
                                          if (!hasRevealed && value >= revealAt)
                                          {
                                              hasRevealed = true;
                                              onReveal?.Invoke();
                                          }
                                      })
                                     .setOnComplete(delegate
                                      {
                                          // The tween is marked finished before the callbacks run,
                                          // so IsPlaying is already false inside them and
                                          // onComplete can start a new Play.
                                          this._tweenId = -1;
                                          this._image.sprite = this._idleSprite;

                                          if (!hasRevealed)
                                          {
                                              onReveal?.Invoke();
                                          }

                                          onComplete?.Invoke();
                                      })
                                     .id;

            // A revealTime of 0 or less reveals right after the start. The flag is set first so
            // the update callback does not reveal again.
            if (revealAt <= 0f)
            {
                hasRevealed = true;
                onReveal?.Invoke();
            }
        }

        /// <summary>Stops any animation and shows the open-book image.</summary>
        public void StopAndReset()
        {
            if (this._tweenId >= 0)
            {
                LeanTween.cancel(id: this._tweenId);
                this._tweenId = -1;
            }

            if (this._image != null)
            {
                this._image.sprite = this._idleSprite;
            }
        }

        private void OnDisable()
        {
            this.StopAndReset();
        }
    }
}
