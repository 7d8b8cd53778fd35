/*
 * Turns published networked events into on-screen messages. An event config can map to a small
 * message, a big message, or both. A small message swaps in after a delay with animations, and
 * either stays until replaced or reverts after a given duration to the last permanent message. Big
 * messages are queued and shown one at a time with a fade, an impact sound and a post-processing
 * volume pulse. The busy flag clears only after a big message's fade-out and a short trailing
 * delay, which then pulls the next queued message.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using GodspearP.GTween;
using GodspearP.TweeningAnimations;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using Volume = UnityEngine.Rendering.Volume;

namespace Bralezo.Scripts.Gameplay.UI
{
    public class UIMessagesPrinter : MonoBehaviour
    {
        [SerializeField] 
        private CanvasGroup _canvasGroup;
        
        [SerializeField] 
        private SerializedDictionary<NetworkedEventConfig, string> _smallMessageTextDictionary = new();

        [SerializeField] 
        private SerializedDictionary<NetworkedEventConfig, string> _bigMessageTextDictionary = new();

        [Space]
        
        [SerializeField] 
        private TMP_Text _smallMessageText;
        
        [Space]
        
        [SerializeField] 
        private TMP_Text _bigMessageText;
        
        [SerializeField] 
        private TMP_Text _bigMessageSubText;

        /// <summary>
        /// True from dequeue until 0.5 s after the fade-out ends; while it is set, new big messages
        /// wait in the queue.
        /// </summary>
        private bool _isShowingBigMessage;

        private readonly Queue<string> _bigMessageTextQueue = new();
        
        [Space]
        [SerializeField] 
        private StudioEventEmitter _bigTextImpactSound;
        
        [SerializeField] 
        private Volume _postProcessingVolume;
        
        [SerializeField]
        private AnimationSequence _smallTextChangedAnimation;
        
        [SerializeField]
        private AnimationSequence _smallTextConstantAnimation;

        private LTDescr _setSmallText;
        
        private LTDescr _clearSmallText;

        /// <summary>
        /// Text restored after a timed small message expires; ShowSmallText sets it only when
        /// called with maxDuration 0.
        /// </summary>
        private string _permanentSmallMessage;
        
        private void Awake()
        {
            _smallMessageText.text = "";
            _smallTextChangedAnimation.InitialSetup(gameObject, this);
            _smallTextConstantAnimation.InitialSetup(gameObject, this);
        }
        
        private void Start()
        {
            GameManager.NetworkedEvents.OnEventPublished += ProcessMessage;
        }

        private void OnDestroy()
        {
            // Skips unsubscribing when no game manager instance exists.
            if (GameManager.Instance == null)
                return;
            GameManager.NetworkedEvents.OnEventPublished -= ProcessMessage;
        }

        private void ProcessMessage(NetworkedEventConfig eventConfig)
        {
            if (_smallMessageTextDictionary.TryGetValue(eventConfig, out string smallMessage))
            {
                // Set at once here, then set again by ShowSmallText after its one-second delay.
                _smallMessageText.text = smallMessage;
                // No duration is passed, so event-driven small messages become the permanent
                // message.
                ShowSmallText(smallMessage);
            }

            if (_bigMessageTextDictionary.TryGetValue(eventConfig, out string bigMessage))
            {
                AddBigMessageToQueue(bigMessage);
            }
        }

        private void AddBigMessageToQueue(string message)
        {
            _bigMessageTextQueue.Enqueue(message);
            UpdateQueue();
        }

        private void UpdateQueue()
        {
            // Returns early while a message is showing; the completion chain in ShowBigText calls
            // back here for the next one.
            if (_isShowingBigMessage || _bigMessageTextQueue.Count == 0) return;

            _isShowingBigMessage = true;
            
            ShowBigText(_bigMessageTextQueue.Dequeue());
        }

        private void ShowBigText(string message)
        {
            _canvasGroup.alpha = 0;
            
            // "/" separates the headline from the subtext. Example: "Victory/All done" shows
            // "Victory" with subtext "All done". "Victory" or "Victory/" hides the subtext, and
            // any parts after the second are ignored.
            string[] messageParts = message.Split("/");
            _bigMessageText.text = messageParts[0];
            if (messageParts.Length > 1 && !string.IsNullOrEmpty(messageParts[1]))
            {
                _bigMessageSubText.text = messageParts[1];
                _bigMessageSubText.gameObject.SetActive(true);
            }
            else
            {
                _bigMessageSubText.gameObject.SetActive(false);
            }

            // Timeline: 0.7 s wait, 0.3 s fade in, impact sound, 3 s fade out, then 0.5 s before
            // the busy flag clears. That makes about 4.5 s per big message.
            LeanTween.alphaCanvas(_canvasGroup, 1f, 0.3f).setDelay(0.7f).setEaseOutQuad().setOnComplete(() =>
            {
                _bigTextImpactSound.Play();
                LeanTween.alphaCanvas(_canvasGroup, 0f, 3f).setEaseInExpo().setOnComplete(() =>
                {
                    LeanTween.delayedCall(0.5f, () =>
                    {
                        _isShowingBigMessage = false;
                        UpdateQueue();
                    });
                });
            });
            
            // Runs alongside the fade: after the same 0.7 s delay the volume weight rises 0 to 0.7
            // over 0.5 s, then falls back to 0 over 3 s.
            LeanTween
                .value(gameObject, 0, 0.7f, 0.5f)
                .setEaseOutQuad()
                .setOnUpdate(val =>
                {
                    _postProcessingVolume.weight = val;
                })
                .setDelay(0.7f)
                .setOnComplete(() =>
                {
                    LeanTween.value(gameObject, 0.7f, 0, 3f)
                        .setEaseInQuad()
                        .setOnUpdate(val =>
                        {
                            _postProcessingVolume.weight = val;
                        });
                });
        }
        
        /// <summary>
        /// Pending set and clear calls are cancelled first, so only the latest call's timing
        /// applies.
        /// </summary>
        public void ShowSmallText(string message, float maxDuration = 0)
        {
            if (_setSmallText != null)
            {
                LeanTween.cancel(_setSmallText.id);
                _setSmallText = null;
            }

            if (_clearSmallText != null)
            {
                LeanTween.cancel(_clearSmallText.id);
                _clearSmallText = null;
            }
            
            // An empty message resets the constant animation but starts neither animation.
            _smallTextConstantAnimation.Reset();
            if (!message.IsNullOrEmpty())
            {
                _smallTextChangedAnimation.Cancel();
                _smallTextChangedAnimation.Animate();
                _smallTextConstantAnimation.AnimateRepeated(0);
            }
            
            // The text swaps one second after the call.
            _setSmallText = LeanTween.delayedCall(1f, () =>
            {
                _smallMessageText.text = message;
                // Only 0 makes the message permanent; a negative duration neither becomes
                // permanent nor schedules a clear.
                if (maxDuration == 0)
                {
                    // Show message permanently
                    _permanentSmallMessage = message;
                }
                
                _setSmallText = null;
            });

            if (maxDuration > 0f)
            {
                // Example: maxDuration 2 shows the text at 1 s and reverts it at 3 s, so it is
                // visible for 2 s.
                _clearSmallText = LeanTween.delayedCall(maxDuration + 1f, () =>
                {
                    _smallMessageText.text = _permanentSmallMessage;
                    _clearSmallText = null;
                });
            }
        }
    }
}
