// Stand-in for the Input System's PlayerInput (working, kept plain): enables its default action map (or all its
// actions when none is named) while enabled, switches maps, and follows the control scheme of the device the
// player last used, raising onControlsChanged. As in the real component, a second enabled PlayerInput on the
// same asset works on a copy of it. No device pairing or binding masks: every device drives every player.
// Fields: "m_Actions" (the asset), "m_DefaultActionMap", "m_DefaultControlScheme" (else the asset's first).
using System;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;
        [SerializeField] private string m_DefaultActionMap;
        [SerializeField] private string m_DefaultControlScheme;

        private InputActionMap _currentActionMap;
        private bool _allActionsActive;
        private string _controlScheme;
        private bool _schemeChosen;

        public event Action<PlayerInput> onControlsChanged;

        public InputActionAsset actions
        {
            get => m_Actions;
            internal set
            {
                bool active = InputSystem.PlayerInputs.Contains(this);
                if (active)
                {
                    OnDisable();
                }

                m_Actions = value;
                _currentActionMap = null;
                _schemeChosen = false;
                if (active)
                {
                    OnEnable();
                }
            }
        }

        internal string defaultActionMap
        {
            get => m_DefaultActionMap;
            set => m_DefaultActionMap = value;
        }

        public string currentControlScheme
        {
            get
            {
                if (!_schemeChosen && m_Actions != null)
                {
                    _schemeChosen = true;
                    _controlScheme = !string.IsNullOrEmpty(m_DefaultControlScheme)
                        ? m_DefaultControlScheme
                        : m_Actions.controlSchemes.Select(s => s.name).FirstOrDefault();
                }

                return _controlScheme;
            }
        }

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            InputActionMap map = m_Actions != null ? m_Actions.FindActionMap(mapNameOrId) : null;
            if (map == null)
            {
                Debug.LogError($"Cannot find action map '{mapNameOrId}' in actions '{m_Actions}'", this);
                return;
            }

            DeactivateInput();
            _currentActionMap = map;
            map.Enable();
        }

        public void DeactivateInput()
        {
            if (_allActionsActive)
            {
                m_Actions.Disable();
                _allActionsActive = false;
            }

            _currentActionMap?.Disable();
        }

        private void OnEnable()
        {
            if (m_Actions != null && InputSystem.PlayerInputs.Any(p => p != this && p.m_Actions == m_Actions))
            {
                m_Actions = Instantiate(m_Actions);
            }

            InputSystem.PlayerInputs.Add(this);
            if (m_Actions == null)
            {
                return;
            }

            if (_currentActionMap == null && !string.IsNullOrEmpty(m_DefaultActionMap))
            {
                SwitchCurrentActionMap(m_DefaultActionMap);
            }
            else if (_currentActionMap != null)
            {
                _currentActionMap.Enable();
            }
            else
            {
                m_Actions.Enable();
                _allActionsActive = true;
            }
        }

        private void OnDisable()
        {
            InputSystem.PlayerInputs.Remove(this);
            if (m_Actions != null)
            {
                DeactivateInput();
            }
        }

        /// <summary>
        /// Switches to a scheme that takes the device the player just used, if the current one does not.
        /// </summary>
        internal void DeviceUsed(InputDevice device)
        {
            if (m_Actions == null)
            {
                return;
            }

            InputControlScheme[] schemes = m_Actions.controlSchemes;
            string current = currentControlScheme;
            if (schemes.Any(s => s.name == current && s.Supports(device)))
            {
                return;
            }

            InputControlScheme next = schemes.FirstOrDefault(s => s.Supports(device));
            if (next.name == null)
            {
                return;
            }

            _controlScheme = next.name;
            try
            {
                onControlsChanged?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }
    }
}
