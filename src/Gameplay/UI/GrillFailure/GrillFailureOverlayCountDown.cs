/*
 * Spawns countdown popups while the grill kill sequence runs. Each non-silent time change is
 * rounded up to whole seconds, and a popup appears only when that second drops below the last one
 * shown; reaching the max second resets the tracker. Popups come from an object pool, are placed
 * at a random point inside the parent rect minus a border, and return to the pool when their
 * animation completes. On seconds divisible by the display rate, the popup shows the next message
 * from the single-player or multiplayer list instead of the number.
 */
using System.Collections.Generic;
using GodspearP.BasicUtilities;
using Bralezo.Scripts.Gameplay.GrillDomain;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using RandomnessExtentions = GodspearP.BasicUtilities.RandomnessExtentions;

namespace Bralezo.Scripts.Gameplay.UI.GrillFailure
{
    public class GrillFailureOverlayCountDown : MonoBehaviour
    {
        [SerializeField, Tooltip("Every x popups will be a message instead of countdown number.")]
        private int _messageDisplayRate = 3;

        [FormerlySerializedAs("_messages")] [SerializeField] private string[] _multiplayerMessages;
        [SerializeField] private string[] _singleplayerMessages;
        [SerializeField] private GrillFailureCountdownElement _countElementPrefab;
        [SerializeField] private RectTransform _countElementParent;

        private IObjectPool<GrillFailureCountdownElement> _countDownElementPool;
        /// <summary>
        /// Starts at 0, so nothing spawns until a time change at the max second raises it.
        /// </summary>
        private int _lastDisplayedSecond;
        /// <summary>
        /// Index of the next message to show; it wraps to 0 once it passes the end of the chosen
        /// list.
        /// </summary>
        private int _messageCounter;

        [SerializeField] private Vector2 _screenEdgeBorder = new Vector2(100, 100);

        private List<GrillFailureCountdownElement> _activeCountElements = new();

        private void Awake()
        {
            // Collection check on, default capacity 10, max size 10000; new elements are created
            // inactive under the parent.
            _countDownElementPool =
                new ObjectPool<GrillFailureCountdownElement>(CreateCountElement, GetCountElement, ReleaseCountElement, DestroyCountElement, true, 10, 10000);

            GameManager.Grill.KillSequence.KillSequenceTimeChanged += GrillKillSequence_TimeChanged;
        }

        private void OnDestroy()
        {
            // During teardown the GameManager may already be gone, in which case there is nothing
            // to unsubscribe from.
            if (!GameManager.HasInstance)
            {
                return;
            }

            GameManager.Grill.KillSequence.KillSequenceTimeChanged -= GrillKillSequence_TimeChanged;
        }

        private void GrillKillSequence_TimeChanged(KillSequenceTimeChangedArgs args)
        {
            if (args.IsSilentChange)
            {
                return;
            }

            // Example with MaxTime 10: time 10 equals the max, so the tracker becomes 10. Time 8.6
            // rounds up to 9, which is below 10, so a popup for 9 spawns and 9 is stored. Time 8.2
            // rounds to 9 again and spawns nothing.
            var currentSecondInt = Mathf.CeilToInt(args.CurrentTime);
            var maxSecondsInt = Mathf.CeilToInt(args.MaxTime);


            if (currentSecondInt < _lastDisplayedSecond && currentSecondInt != maxSecondsInt)
            {
                SpawnNewElement(currentSecondInt, maxSecondsInt);
                _lastDisplayedSecond = currentSecondInt;
                return;
            }

            if (currentSecondInt == maxSecondsInt)
            {
                _lastDisplayedSecond = maxSecondsInt;
            }
        }

        private void SpawnNewElement(int currentSecond, int maxSeconds)
        {
            var textToDisplay = currentSecond.ToString();

            var messages = GameManager.Settings.SharedGameValues.SinglePlayerMode.Value ? _singleplayerMessages : _multiplayerMessages;

            // Example with rate 3: seconds 9, 6, 3 and 0 show the next message in turn, and other
            // seconds show the number.
            if (currentSecond % _messageDisplayRate == 0)
            {
                if (_messageCounter >= messages.Length)
                {
                    _messageCounter = 0;
                }

                textToDisplay = messages[_messageCounter++];
            }

            var element = _countDownElementPool.Get();

            PositionElementAtRandomScreenPoint(element);

            // Releasing on completion deactivates the element and removes it from the active list.
            element.Animate(textToDisplay, currentSecond, maxSeconds, () => _countDownElementPool.Release(element));
        }

        private void PositionElementAtRandomScreenPoint(GrillFailureCountdownElement element)
        {
            // Leaves the position unchanged if the element has no RectTransform or no parent is
            // set.
            if (element.transform is not RectTransform rect ||
                _countElementParent == null)
            {
                return;
            }

            var parentRect = _countElementParent.rect;
            var localRect = rect.rect;

            // The pivot's share of the width is added on the min side and the rest is subtracted
            // on the max side, keeping the whole element plus the border inside. Example: parent x
            // from -960 to 960, border 100, width 200, pivot 0.5 gives x from -760 to 760.
            var minX = parentRect.xMin + _screenEdgeBorder.x + localRect.width * rect.pivot.x;
            var maxX = parentRect.xMax - _screenEdgeBorder.x - localRect.width * (1f - rect.pivot.x);

            var minY = parentRect.yMin + _screenEdgeBorder.y + localRect.height * rect.pivot.y;
            var maxY = parentRect.yMax - _screenEdgeBorder.y - localRect.height * (1f - rect.pivot.y);

            // If the parent is too small for the element plus the border, the range is inverted
            // and that axis falls back to 0.
            var randomX = minX <= maxX ? Random.Range(minX, maxX) : 0f;
            var randomY = minY <= maxY ? Random.Range(minY, maxY) : 0f;

            rect.anchoredPosition = new Vector2(randomX, randomY);
        }

        private GrillFailureCountdownElement CreateCountElement()
        {
            var element = Instantiate(_countElementPrefab, _countElementParent);
            element.gameObject.SetActive(false);
            return element;
        }

        private void GetCountElement(GrillFailureCountdownElement element)
        {
            element.gameObject.SetActive(true);
            _activeCountElements.Add(element);
        }

        private void ReleaseCountElement(GrillFailureCountdownElement element)
        {
            element.gameObject.SetActive(false);
            _activeCountElements.RemoveIfExists(element);
        }

        private void DestroyCountElement(GrillFailureCountdownElement element)
        {
            // Skips elements whose object has already been destroyed.
            if (element != null)
            {
                Destroy(element.gameObject);
            }
        }
    }
}
