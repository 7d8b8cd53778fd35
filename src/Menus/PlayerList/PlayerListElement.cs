/*
 * Fills one row of the player list. It shows a player's name, marks the local player, and gives
 * other players a volume slider that reads and writes their volume multiplier in
 * GlobalGameSettings, keyed by the actor's input authority. SetPlayer binds the row, ClearPlayer
 * unbinds it, and slider changes are ignored while the row is unbound.
 */
using Bralezo.Scripts.SteamIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Menus.SettingsMenu;

namespace Bralezo.Scripts.Menus.PlayerList
{
    public class PlayerListElement : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _playerNameText;

        [SerializeField]
        private Slider _volumeSlider;

        [SerializeField]
        private GameObject _localPlayerGameObject;

        public Slider VolumeSlider => _volumeSlider;

        /// <summary>
        /// Derived from the local-player marker that SetPlayer toggles, not stored separately.
        /// </summary>
        public bool IsLocalPlayer => _localPlayerGameObject.activeSelf;
        
        private PlayerActor _setPlayerActor;

        private void Awake()
        {
            _volumeSlider.onValueChanged.AddListener(VolumeSlider_ValueChanged);
        }

        private void OnDestroy()
        {
            _volumeSlider.onValueChanged.RemoveListener(VolumeSlider_ValueChanged);
        }

        private void VolumeSlider_ValueChanged(float val)
        {
            if (_setPlayerActor == null) return;
            
            GlobalGameSettings.SetVolumeMultiplier(_setPlayerActor.Object.InputAuthority, val);
        }

        internal void SetPlayer(PlayerActor playerActor, bool isLocalPlayer)
        {
            _setPlayerActor = playerActor;
            _playerNameText.text = _setPlayerActor.PlayerName.Value;
            _localPlayerGameObject.SetActive(isLocalPlayer);
            _volumeSlider.gameObject.SetActive(!isLocalPlayer);
            // Loads the stored multiplier without raising onValueChanged, so binding a row does
            // not write the value straight back.
            _volumeSlider.SetValueWithoutNotify(GlobalGameSettings.GetVolumeMultiplier(playerActor.Object.InputAuthority));
        }

        internal void ClearPlayer()
        {
            _setPlayerActor = null;
            // The slider and local marker are left as they were; only the binding and name are
            // reset.
            _playerNameText.text = "PlayerName";
        }
    }
}
