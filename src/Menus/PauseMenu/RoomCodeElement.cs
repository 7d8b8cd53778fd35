/*
 * Shows the current session's room name and region with a copy button, and masks the name with
 * asterisks when the HideRoomCode runtime setting is on. The text is refreshed whenever the
 * AppearableElement appears, by reading the NetworkRunner session. ToggleVisible reveals a masked
 * code until it is toggled again, and the object is deactivated in single-player mode.
 */
using System;
using Fusion;
using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Gameplay;
using GodspearP.UIElements;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Menus.PauseMenu
{
    [RequireComponent(typeof(AppearableElement))]
    public class RoomCodeElement : MonoBehaviour
    {
        private AppearableElement _element;

        [SerializeField]
        private TextMeshProUGUI _roomCodeText;

        [SerializeField]
        private TextMeshProUGUI _regionCodeText;

        [SerializeField]
        private ClickableElement _copyRoomButton;

        private string _actualRoomCode;

        private bool _hidden;

        private void Awake()
        {
            _element = GetComponent<AppearableElement>();
            _element.Appeared += Element_Appeared;
            _copyRoomButton.Clicked += CopyRoomButton_Clicked;
            
            // Kept for the object's lifetime rather than per enable, because the handler turns
            // this object off and must still receive the switch back to reactivate it.
            GameManager.Settings.SharedGameValues.SinglePlayerMode.Subscribe(OnSinglePlayerModeChanged, true);
        }


        private void OnEnable()
        {
            // Changes made while the object is disabled are applied by Element_Appeared, which
            // reads the setting again.
            LocalGameSettings.RuntimeSettings.HideRoomCode.Subscribe(UpdateRoomCodeText, false);
        }

        private void OnDisable()
        {
            LocalGameSettings.RuntimeSettings.HideRoomCode.Unsubscribe(UpdateRoomCodeText);
        }

        private void OnDestroy()
        {
            _element.Appeared -= Element_Appeared;
            _copyRoomButton.Clicked -= CopyRoomButton_Clicked;

            if (GameManager.Instance == null) return;
            
            GameManager.Settings.SharedGameValues.SinglePlayerMode.Unsubscribe(OnSinglePlayerModeChanged);
        }
        
        private void OnSinglePlayerModeChanged(bool singlePlayerMode)
        {
            gameObject.SetActive(!singlePlayerMode);
        }

        private void CopyRoomButton_Clicked(object sender, EventArgs e)
        {
            // Copies the unmasked code, so copying works while the display is hidden.
            GUIUtility.systemCopyBuffer = _actualRoomCode;
        }

        private void Element_Appeared(object sender, EventArgs e)
        {
            NetworkRunner runner = BralezoLifeCycleManager.Runner;
            if (runner.IsInSession)
            {
                _actualRoomCode = runner.SessionInfo.Name;
                UpdateRoomCodeText(ShouldHideRoomCode());
                _regionCodeText.text = runner.SessionInfo.Region;
            }
            else
            {
                _actualRoomCode = "";
                _roomCodeText.text = "Not in room";
                _regionCodeText.text = "";
            }
        }

        private void UpdateRoomCodeText(bool hide)
        {
            _hidden = hide;
            _roomCodeText.text = hide ? "******" : _actualRoomCode;
        }
        
        private bool ShouldHideRoomCode()
        {
            return LocalGameSettings.RuntimeSettings.HideRoomCode;
        }

        public void ToggleVisible()
        {
            // With the setting on, hidden gives !true && true = false and the code is shown, and
            // shown gives true && true and it is masked again; with the setting off the result is
            // always false and the code stays visible.
            UpdateRoomCodeText(!_hidden && ShouldHideRoomCode());
        }
    }
}
