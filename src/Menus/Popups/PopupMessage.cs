/*
 * PopupMessage is an asset describing one popup. Its Show methods publish a ShowPopupMessageEvent
 * instead of opening anything directly. PopupMessageListener becomes enabled once a local player
 * is assigned and then handles that event. It drops once-only messages that were already shown,
 * and defers location-bound messages until the local player stands in that location. It then picks
 * a god and builds the open data matching the asset's PopupType for PopupManager. Deferred
 * messages are rechecked every frame in Update and published again once the location matches.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.LocalPlayer;
using Bralezo.Scripts.Gameplay.Locations;
using Bralezo.Scripts.Menus.Popups.Implementations;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Menus.Popups
{
    /// <summary>
    /// Container class for popup messages that can be configured via ScriptableObject
    /// </summary>
    [CreateAssetMenu(menuName = "Bralezo/Misc/Popup Message")]
    public class PopupMessage : ScriptableObject
    {
        #region Instance Fields

        /// <summary>
        /// Tracked by each listener in an in-memory set, so "once" holds only for that listener
        /// instance.
        /// </summary>
        public bool DisplayOnlyOnce;

        public PopupType PopupType;

        public string Title;

        [Multiline(3)]
        public string Message;

        public VoiceLineGodConfig VoiceLineConfig;

        [Tooltip("How long to show this popup - leave 0 for default.")]
        public float CustomDuration = 0f;

        /// <summary>
        /// When set, GodForMessage wins over both the god passed to Show and the current god.
        /// </summary>
        public bool UseFixedGod;

        public Gods GodForMessage;

        [Tooltip("If true will only show the popup when the local player enters the location.")]
        public bool ShowInLocation;

        public Location Location;
        
        #endregion

        #region Methods

        /// <summary>
        /// The god passed here is used only when the asset has no fixed god and the value isn't
        /// Gods.None.
        /// </summary>
        public void Show(Gods god, bool alwaysShow = false)
        {
            new ShowPopupMessageEvent(this, alwaysShow)
            {
                God = god,
            }.Publish();
        }

        /// <summary>
        /// The event's God is left at its default value.
        /// </summary>
        public void Show(bool alwaysShow = false)
        {
            new ShowPopupMessageEvent(this, alwaysShow).Publish();
        }

        #endregion
    }

    public class PopupMessageListener : LocalPlayerMonoBehaviour
    {
        #region Instance Fields

        /// <summary>
        /// Once-only messages that have already been opened.
        /// </summary>
        private readonly HashSet<PopupMessage> _displayedMessages = new();
        /// <summary>
        /// Location-bound messages waiting for the player. `_next` is a scratch list swapped with
        /// this one each frame so no new list is allocated.
        /// </summary>
        private List<PopupMessage> _messages = new();
        private List<PopupMessage> _next = new();

        #endregion
        
        #region Methods

        /// <summary>
        /// Enabling triggers OnEnable, which subscribes to the event.
        /// </summary>
        protected override void OnLocalPlayerAssigned()
        {
            enabled = true;
        }
        
        private void OnEnable()
        {
            GameEvent.AddListener<ShowPopupMessageEvent>(OnShowPopupMessage);
        }


        private void OnDisable()
        {
            GameEvent.RemoveListener<ShowPopupMessageEvent>(OnShowPopupMessage);
        }

        private void OnShowPopupMessage(ShowPopupMessageEvent showPopupMessage)
        {
            var popupMessage = showPopupMessage.PopupMessage;
            // AlwaysShow bypasses the once-only check. A once-only message shown this way is still
            // recorded below, which blocks later non-forced shows.
            if (!showPopupMessage.AlwaysShow && popupMessage.DisplayOnlyOnce && _displayedMessages.Contains(popupMessage))
            {
                return;
            }

            // A deferred message is not marked as displayed yet. The list allows duplicates, so
            // publishing it twice while away queues it twice.
            if (showPopupMessage.PopupMessage.ShowInLocation && GameManager.LocalPlayer.Location != showPopupMessage.PopupMessage.Location)
            {
                _messages.Add(showPopupMessage.PopupMessage);
                return;
            }

            if (popupMessage.DisplayOnlyOnce)
            {
                _displayedMessages.Add(popupMessage);
            }

            // God priority is fixed god, then the event's god when it isn't None, then the current
            // god. For example, a call to Show(god) on an asset with UseFixedGod set still uses
            // GodForMessage.
            var god = GameManager.God.CurrentGod.Value;           
            if (showPopupMessage.PopupMessage.UseFixedGod)
            {
                god = showPopupMessage.PopupMessage.GodForMessage;
            }
            else if (showPopupMessage.God != Gods.None)
            {
                god = showPopupMessage.God;
            }

            switch (popupMessage.PopupType)
            {
                case PopupType.GodMessage:
                    PopupManager.OpenPopup(PopupType.GodMessage, new GodMessagePopupOpenData
                    {
                        God = god,
                        Title = popupMessage.Title,
                        Message = popupMessage.Message,
                        Duration = popupMessage.CustomDuration,
                    });
                    break;
                case PopupType.RewardGranted:
                    PopupManager.OpenPopup(PopupType.RewardGranted, new RewardGrantedPopupOpenData(popupMessage.Title, popupMessage.Message, god, false)
                    {
                        Duration = popupMessage.CustomDuration,
                    });
                    break;
                // This case and GatherOfferings both use FullScreenBlackBackgroundMessagePopupData
                // with the asset's Title as the message, so the asset's Message text is not shown.
                case PopupType.FullScreenBlackBackgroundMessage:
                    PopupManager.OpenPopup(PopupType.FullScreenBlackBackgroundMessage, new FullScreenBlackBackgroundMessagePopupData
                    {
                        Message = popupMessage.Title,
                        VoiceLineGodConfig = popupMessage.VoiceLineConfig,
                        Duration = popupMessage.CustomDuration,
                    });
                    break;
                case PopupType.GatherOfferings:
                    PopupManager.OpenPopup(PopupType.GatherOfferings, new FullScreenBlackBackgroundMessagePopupData()
                    {
                        Message = popupMessage.Title,
                        VoiceLineGodConfig = popupMessage.VoiceLineConfig,
                        Duration = popupMessage.CustomDuration,
                    });
                    break;
                // The god event banner also shows the asset's Title rather than its Message.
                case PopupType.GodEvent:
                    PopupManager.OpenPopup(PopupType.GodEvent, new GodEventPopupOpenData
                    {
                        Message = popupMessage.Title,
                        God = god,
                        VoiceLineGodConfig = popupMessage.VoiceLineConfig,
                        Duration = popupMessage.CustomDuration,
                    });
                    break;
                    
                // Any other popup type opens nothing. The error names the asset and passes it as
                // context so it can be found from the log.
                default:
                    Debug.LogError($"Unsupported PopupMessage.PopupType: {popupMessage.PopupType} ({popupMessage.name})", popupMessage);
                    break;
            }
        }

        private void Update()
        {
            if (_messages.Count == 0)
            {
                return;
            }

            // Matching messages are republished through Show() without a god or AlwaysShow, so
            // they pass through the once-only, god and location checks again with default
            // settings.
            _next.Clear();
            foreach (var message in _messages)
            {
                if (LocalPlayer.Location == message.Location)
                {
                    message.Show();
                    continue;
                }

                _next.Add(message);
            }
            
            // Swap!
            (_messages, _next) = (_next, _messages);
        }
        #endregion
    }

    /// <summary>
    /// Event carrying the asset to show, an optional god override and whether to ignore the
    /// once-only rule.
    /// </summary>
    public class ShowPopupMessageEvent : GameEvent
    {
        public PopupMessage PopupMessage { get; }
        public Gods God { get; set; }
        public bool AlwaysShow { get; }

        public ShowPopupMessageEvent(PopupMessage popupMessage, bool alwaysShow)
        {
            PopupMessage = popupMessage;
            AlwaysShow = alwaysShow;
        }
    }
}
