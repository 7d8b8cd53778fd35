using System;
using System.Collections.Generic;

using Fusion;

using GodspearP.BasicUtilities;
using GodspearP.GTween;

using UnityEngine;

namespace Bralezo.Scripts.Menus.Popups
{
    /// <summary>
    ///     class used to manage the opening of popups, can be used to queue popups.
    ///     It creates instances of all prefab popups from popup data to an internal dictionary.
    /// </summary>
    public class PopupManager : Singleton<PopupManager>
    {
        private Dictionary<PopupType, BasePopup> _popupInstances = new();
        private readonly List<PopUpQueueElement> _queue = new();

        private BasePopup _currentOpenPopup;
        private System.Action _currentPopupCloseAction;
        private int _delayTweenId;
        private bool _popupPresent;

        public bool SkipAllPopups { get; set; }

        protected override void SingletonAwake()
        {
            _popupInstances.Clear();

            // Every popup is instantiated once up front and reused. Closed is subscribed so the
            // queue can move on.
            foreach (var prefab in PopupData.PopupPrefabs)
            {
                var popup = Instantiate(prefab.Value, transform);
                popup.Closed += Popup_Closed;

                _popupInstances.AddOrModifyValue(prefab.Key, popup);
            }
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            if (sender is not BasePopup popup)
            {
                return;
            }

            // A close from a popup that is not the current one is ignored, so only the tracked
            // popup releases the queue.
            if (popup != _currentOpenPopup)
            {
                return;
            }

            // The callback runs before the state is cleared, while _currentOpenPopup still refers
            // to the popup that closed.
            _currentPopupCloseAction?.Invoke();

            _currentOpenPopup = null;
            _popupPresent = false;
        }

        /// <summary>
        ///     This method is used to open a popup via the popup manager.
        /// </summary>
        /// <param name="popupType">Type of popup (set in editor)</param>
        /// <param name="openData">Open data that controls how the popup will open</param>
        /// <param name="delay">Delay from opening until the popup happens</param>
        /// <param name="onPopupClosed">if the popup closes, popup manager will fire this action afterwards</param>
        public static void OpenPopup(PopupType popupType, BasePopupOpenData openData = null, float delay = 0, System.Action onPopupClosed = null)
        {
            Instance.QueuePopUp(new PopUpQueueElement(popupType, openData, delay, onPopupClosed));
        }

        private void OpenPopupInstance(PopupType popupType, BasePopupOpenData openData, float delay, System.Action onPopupClosed)
        {
            BasePopup popupInstance = _popupInstances[popupType];

            if(popupInstance == null)
            {
                return;
            }

            // Only one delayed open is pending at a time; a new request cancels the previous
            // delay.
            LeanTween.cancel(_delayTweenId);

            _delayTweenId = LeanTween.delayedCall(delay, () =>
            {
                // If another popup opened during the delay, this request is dropped rather than
                // queued again.
                if (_currentOpenPopup != null)
                {
                    return;
                }

                _currentPopupCloseAction = onPopupClosed;
                _currentOpenPopup = popupInstance;
                popupInstance.OpenPopup(openData);

            }).id;
        }

        public void QueuePopUp(PopUpQueueElement element)
        {
            _queue.Add(element);
        }

        private void Update()
        {
            if (_popupPresent)
            {
                return;
            }

            if(_queue.Count == 0)
            {
                return;
            }

            // Every queued entry's delay counts down at the same time. The first one that expires
            // opens with no extra delay, and the loop stops so only one opens per frame.
            for (var i = 0; i < _queue.Count; i++)
            {
                var element = _queue[i];
                element.Delay -= Time.deltaTime;

                if (element.Delay <= 0)
                {
                    // Set before opening, so later frames keep waiting until Popup_Closed clears
                    // it.
                    _popupPresent = true;
                    _queue.RemoveAt(i);

                    Instance.OpenPopupInstance(element.PopupType, element.OpenData, 0f, element.OnPopupClosed);
                    break;
                }
            }
        }
    }
}
