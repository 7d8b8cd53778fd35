// Stand-in for the Input System's InputActionAsset, InputActionMap, InputControlScheme and InputActionReference
// (working). An asset file describes them (Resources format, see Core/Resources.cs):
// InputActionAsset: {"$type": "UnityEngine.InputSystem.InputActionAsset",
//   "m_ActionMaps": [{"m_Name": "Character Controls", "m_Actions": [{"m_Name": "Jump", "m_Type": "Button"}, ...],
//                     "m_Bindings": [{"m_Path": "<Keyboard>/space", "m_Action": "Jump", "m_Groups": "Keyboard&Mouse"},
//                                    {"m_Path": "2DVector", "m_Action": "Move", "m_Flags": "Composite"},
//                                    {"m_Name": "up", "m_Path": "<Keyboard>/w", "m_Action": "Move", "m_Flags": "PartOfComposite"}, ...]}],
//   "m_ControlSchemes": [{"m_Name": "Keyboard&Mouse", "m_Devices": ["<Keyboard>", "<Mouse>"]}, {"m_Name": "Gamepad", "m_Devices": ["<Gamepad>"]}]}
// InputActionReference: {"$type": "UnityEngine.InputSystem.InputActionReference", "m_Asset": "<asset file>",
//   "m_ActionId": "Map/Action" (or the action's name or id)}.
// Ids left out are made from the names, the same on every run, so saved overrides find their bindings again.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject, ISerializationCallbackReceiver, IEnumerable<InputAction>
    {
        [SerializeField] private InputActionMap[] m_ActionMaps;
        [SerializeField] private InputControlScheme[] m_ControlSchemes;

        private bool _linked;

        internal InputActionMap[] actionMaps
        {
            get
            {
                Link();
                return m_ActionMaps;
            }
        }

        internal InputControlScheme[] controlSchemes => m_ControlSchemes ?? Array.Empty<InputControlScheme>();

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction action = null;
            if (!string.IsNullOrEmpty(actionNameOrId))
            {
                int slash = actionNameOrId.IndexOf('/');
                if (Guid.TryParse(actionNameOrId, out Guid id))
                {
                    action = this.FirstOrDefault(a => a.id == id);
                }
                else if (slash > 0)
                {
                    action = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
                }
                else
                {
                    action = actionMaps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
                }
            }

            if (action == null && throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'", nameof(actionNameOrId));
            }

            return action;
        }

        internal InputActionMap FindActionMap(string nameOrId) =>
            actionMaps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase) ||
                                           (Guid.TryParse(nameOrId, out Guid id) && m.id == id));

        public void Enable()
        {
            foreach (InputActionMap map in actionMaps)
            {
                map.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputActionMap map in actionMaps)
            {
                map.Disable();
            }
        }

        public IEnumerator<InputAction> GetEnumerator() => actionMaps.SelectMany(m => m.m_Actions).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            _linked = false;
            Link();
        }

        /// <summary>
        /// Builds a map in code (tests): asset.AddActionMap("UI").AddAction("Submit", InputActionType.Button, "&lt;Keyboard&gt;/enter").
        /// </summary>
        internal InputActionMap AddActionMap(string mapName)
        {
            var map = new InputActionMap(mapName, Array.Empty<InputAction>(), Array.Empty<InputBinding>());
            m_ActionMaps = actionMaps.Append(map).ToArray();
            map.Setup(this);
            return map;
        }

        internal void AddControlScheme(string schemeName, params string[] devices) =>
            m_ControlSchemes = controlSchemes.Append(new InputControlScheme(schemeName, devices)).ToArray();

        /// <summary>
        /// Points the maps at this asset and the actions at their bindings.
        /// </summary>
        private void Link()
        {
            if (_linked)
            {
                return;
            }

            _linked = true;
            m_ActionMaps ??= Array.Empty<InputActionMap>();
            foreach (InputActionMap map in m_ActionMaps)
            {
                map.Setup(this);
            }
        }

        /// <summary>
        /// Binding and map ids that are missing are made here from an MD5 hash of their names, so
        /// they come out the same on every run, whereas the Input System gives new ids random
        /// GUIDs.
        /// </summary>
        internal static Guid MakeId(string key)
        {
            using MD5 md5 = MD5.Create();
            return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty)));
        }
    }

    [Serializable]
    public sealed class InputActionMap
    {
        [SerializeField] private string m_Name;
        [SerializeField] private string m_Id;
        [SerializeField] internal InputAction[] m_Actions;
        [SerializeField] internal InputBinding[] m_Bindings;

        internal InputActionAsset m_Asset;

        internal InputActionMap()
        {
        }

        internal InputActionMap(string name, InputAction[] actions, InputBinding[] bindings)
        {
            m_Name = name;
            m_Actions = actions;
            m_Bindings = bindings;
        }

        internal string name => m_Name;

        internal Guid id => Guid.TryParse(m_Id, out Guid guid) ? guid : Guid.Empty;

        internal void Enable()
        {
            foreach (InputAction action in m_Actions)
            {
                action.Enable();
            }
        }

        internal void Disable()
        {
            foreach (InputAction action in m_Actions)
            {
                action.Disable();
            }
        }

        internal InputAction FindAction(string nameOrId) =>
            m_Actions.FirstOrDefault(a => string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase) ||
                                          (Guid.TryParse(nameOrId, out Guid id) && a.id == id));

        internal InputAction AddAction(string actionName, InputActionType type = InputActionType.Value, string binding = null, string expectedControlType = null)
        {
            var action = new InputAction(actionName, type, expectedControlType);
            m_Actions = m_Actions.Append(action).ToArray();
            if (binding != null)
            {
                m_Bindings = m_Bindings.Append(new InputBinding(binding, actionName)).ToArray();
            }

            Setup(m_Asset);
            return action;
        }

        internal void AddBindings(IEnumerable<InputBinding> bindings)
        {
            m_Bindings = m_Bindings.Concat(bindings).ToArray();
            Setup(m_Asset);
        }

        /// <summary>
        /// Gives missing ids and tells each action which bindings are its own (a composite's parts go with their
        /// header's action when they name none).
        /// </summary>
        internal void Setup(InputActionAsset asset)
        {
            m_Asset = asset;
            m_Actions ??= Array.Empty<InputAction>();
            m_Bindings ??= Array.Empty<InputBinding>();
            if (string.IsNullOrEmpty(m_Id))
            {
                m_Id = InputActionAsset.MakeId(m_Name).ToString();
            }

            var owned = m_Actions.Select(_ => new List<int>()).ToArray();
            string compositeAction = null;
            for (int i = 0; i < m_Bindings.Length; i++)
            {
                string actionName = m_Bindings[i].action;
                if (m_Bindings[i].isComposite)
                {
                    compositeAction = actionName;
                }
                else if (m_Bindings[i].isPartOfComposite && string.IsNullOrEmpty(actionName))
                {
                    actionName = compositeAction;
                }

                if (string.IsNullOrEmpty(m_Bindings[i].id))
                {
                    m_Bindings[i].id = InputActionAsset.MakeId($"{m_Name}/{i}/{m_Bindings[i].path}").ToString();
                }

                InputAction owner = string.IsNullOrEmpty(actionName) ? null : FindAction(actionName);
                if (owner != null)
                {
                    owned[Array.IndexOf(m_Actions, owner)].Add(i);
                }
            }

            for (int i = 0; i < m_Actions.Length; i++)
            {
                m_Actions[i].Link(this, owned[i].ToArray());
            }
        }
    }

    [Serializable]
    public struct InputControlScheme
    {
        [SerializeField] private string m_Name;
        [SerializeField] private string[] m_Devices;

        internal InputControlScheme(string name, string[] devices)
        {
            m_Name = name;
            m_Devices = devices;
        }

        internal string name => m_Name;

        /// <summary>
        /// Whether the device is one the scheme asks for ("&lt;Keyboard&gt;", "&lt;Gamepad&gt;").
        /// </summary>
        internal bool Supports(InputDevice device) =>
            m_Devices != null && m_Devices.Any(d => device.HasLayout(d.Trim().TrimStart('<').TrimEnd('>')));
    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputActionAsset m_Asset;
        [SerializeField] private string m_ActionId;

        private InputAction _action;

        public InputAction action
        {
            get
            {
                if (_action == null && m_Asset != null)
                {
                    _action = m_Asset.FindAction(m_ActionId);
                }

                return _action;
            }
        }

        internal static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.m_Asset = action.m_ActionMap?.m_Asset;
            reference.m_ActionId = action.id.ToString();
            reference._action = action;
            return reference;
        }
    }
}
