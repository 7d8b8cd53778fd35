/*
 * Leaves the game when the attached clickable element is clicked, first ending any busy run as
 * cancelled.
 */
using System;
using GodspearP.UIElements;
using UnityEngine;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Analytics.AnalyticsEvents;

namespace Bralezo.Scripts
{
    [RequireComponent(typeof(ClickableElement))]
    public class LeaveGameButton : MonoBehaviour
    {
        private ClickableElement _clickableElement;
        
        private void Awake()
        {
            _clickableElement = GetComponent<ClickableElement>();
            // Subscribed in Awake and removed in OnDestroy, so the handler lives exactly as long
            // as the component.
            _clickableElement.Clicked += _clickableElement_Clicked;
        }

        private void OnDestroy()
        {
            _clickableElement.Clicked -= _clickableElement_Clicked;
        }

        private void _clickableElement_Clicked(object sender, EventArgs e)
        {
            // A run still in progress is cleared and reported as cancelled before leaving, while
            // an idle run publishes no event.
            if (GameManager.ActiveRunData.IsBusy)
            {
                GameManager.ActiveRunData.IsBusy = false;
                RunFinishedEvent.Publish(RunFinishedEvent.RunFinishedReason.Cancelled);
            }
            BralezoLifeCycleManager.LeaveGame();
        }
    }
}
