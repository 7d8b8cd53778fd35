// Stand-in for the Input System's InputAction (working): enable/disable, started/performed/canceled callbacks,
// ReadValue, IsPressed, driven by the controls its bindings' effective paths resolve to (InputSystem.Changed).
// Button actions go started and performed on a press past the press point and canceled on release; Value actions
// go started/performed on a non-default value, performed on each change, canceled back at default (and check
// the controls' state when enabled); PassThrough actions perform on every change. Among several bound controls
// the most actuated drives the action. Asset fields: "m_Name", "m_Type" (Value, Button, PassThrough),
// "m_ExpectedControlType" ("Button", "Axis", "Vector2"...), "m_Id" (optional).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    internal enum InputActionType
    {
        Value,
        Button,
        PassThrough,
    }

    internal enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled,
    }

    [Serializable]
    public sealed class InputAction : IDisposable
    {
        private const float ReleasePoint = ButtonControl.DefaultPressPoint * 0.75f;

        [SerializeField] private string m_Name;
        [SerializeField] private InputActionType m_Type;
        [SerializeField] private string m_ExpectedControlType;
        [SerializeField] private string m_Id;

        internal InputActionMap m_ActionMap;
        internal int[] m_BindingIndices = Array.Empty<int>();

        private readonly Dictionary<string, float> _parameterOverrides = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        private bool _enabled;
        private InputActionPhase _phase;
        private InputControl _control;
        private object _value;
        private bool _pressed;
        private int _pressFrame = -1;
        private int _releaseFrame = -1;

        internal InputAction()
        {
        }

        internal InputAction(string name, InputActionType type = InputActionType.Value, string expectedControlType = null)
        {
            m_Name = name;
            m_Type = type;
            m_ExpectedControlType = expectedControlType;
        }

        public event Action<CallbackContext> started;

        public event Action<CallbackContext> performed;

        internal event Action<CallbackContext> canceled;

        public string name => m_Name;

        /// <summary>
        /// An action with no parseable id reads Guid.Empty here, whereas the Input System creates a
        /// new random id the first time one is asked for and keeps it.
        /// </summary>
        public Guid id => Guid.TryParse(m_Id, out Guid guid) ? guid : Guid.Empty;

        public bool enabled => _enabled;

        public bool inProgress => _phase == InputActionPhase.Started || _phase == InputActionPhase.Performed;

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(BindingsCopy());

        internal InputActionType type => m_Type;

        internal string expectedControlType => m_ExpectedControlType;

        internal InputActionPhase phase => _phase;

        internal InputControl activeControl => _control;

        internal bool WasPressedThisFrame() => _enabled && _pressFrame == Time.frameCount;

        internal bool WasReleasedThisFrame() => _enabled && _releaseFrame == Time.frameCount;

        public void Enable()
        {
            if (_enabled)
            {
                return;
            }

            _enabled = true;
            _phase = InputActionPhase.Waiting;
            _control = null;
            _value = null;
            _pressed = false;
            InputSystem.EnabledActions.Add(this);
            // The Input System runs this initial state check during the next input update rather
            // than inside Enable, so there its started and performed callbacks do not run before
            // Enable returns, as they can here.
            if (m_Type == InputActionType.Value)
            {
                // Initial state check: a control already held drives the action at once.
                Process();
            }
        }

        public void Disable()
        {
            if (!_enabled)
            {
                return;
            }

            if (inProgress)
            {
                Fire(InputActionPhase.Canceled);
            }

            ForgetState();
            InputSystem.EnabledActions.Remove(this);
        }

        public void Dispose() => Disable();

        /// <summary>
        /// A disabled copy with its own bindings (overrides included), in no asset.
        /// </summary>
        public InputAction Clone()
        {
            var clone = new InputAction(m_Name, m_Type, m_ExpectedControlType) { m_Id = m_Id };
            InputBinding[] copies = BindingsCopy();
            for (int i = 0; i < copies.Length; i++)
            {
                copies[i].action = m_Name;
            }

            new InputActionMap(null, new[] { clone }, copies).Setup(null);
            return clone;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!inProgress)
            {
                return default;
            }

            Evaluate(out object value, out _, out InputControl control);
            if (value == null)
            {
                return default;
            }

            if (value is TValue typed)
            {
                return typed;
            }

            throw new InvalidOperationException(
                $"Cannot read value of type '{typeof(TValue).Name}' from control '{control?.path}' bound to action '{this}' (value type is '{value.GetType().Name}')");
        }

        public bool IsPressed() => _enabled && _pressed;

        /// <summary>
        /// The Input System's version also appends the resolved control paths in brackets and
        /// prints "&lt;Unnamed&gt;" whenever the name is null. Here a null name in a named map
        /// gives "map/", and a map with an empty name gives "/name".
        /// </summary>
        public override string ToString() => m_ActionMap?.name != null ? $"{m_ActionMap.name}/{m_Name}" : m_Name ?? "<Unnamed>";

        internal void Link(InputActionMap map, int[] bindingIndices)
        {
            m_ActionMap = map;
            m_BindingIndices = bindingIndices;
            if (string.IsNullOrEmpty(m_Id))
            {
                m_Id = InputActionAsset.MakeId($"{map?.name}/{m_Name}").ToString();
            }
        }

        internal InputBinding[] BindingsCopy() =>
            m_ActionMap == null ? Array.Empty<InputBinding>() : m_BindingIndices.Select(i => m_ActionMap.m_Bindings[i]).ToArray();

        internal ref InputBinding BindingAt(int bindingIndex)
        {
            if (m_ActionMap == null || bindingIndex < 0 || bindingIndex >= m_BindingIndices.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(bindingIndex), $"Action '{this}' has no binding {bindingIndex}.");
            }

            return ref m_ActionMap.m_Bindings[m_BindingIndices[bindingIndex]];
        }

        internal void SetParameter(string name, float value)
        {
            _parameterOverrides[name] = value;
            Refresh();
        }

        /// <summary>
        /// A composite parameter override, by "Composite:parameter" or by "parameter".
        /// </summary>
        internal bool TryGetParameter(string composite, string parameter, out float value) =>
            _parameterOverrides.TryGetValue($"{composite}:{parameter}", out value) || _parameterOverrides.TryGetValue(parameter, out value);

        /// <summary>
        /// Re-reads the bound controls after the bindings or parameters changed.
        /// </summary>
        internal void Refresh()
        {
            if (_enabled)
            {
                Process();
            }
        }

        internal void ForgetState()
        {
            _enabled = false;
            _phase = InputActionPhase.Disabled;
            _pressed = false;
            _control = null;
            _value = null;
        }

        internal bool IsBoundToAny(List<InputControl> controls)
        {
            foreach (InputBinding binding in BindingsCopy())
            {
                if (!binding.isComposite && InputControlPath.Resolve(binding.effectivePath).Any(controls.Contains))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reacts to a change of the bound controls: phase changes and their callbacks.
        /// </summary>
        internal void Process()
        {
            Evaluate(out object value, out float magnitude, out InputControl control);
            _control = control ?? _control;
            object previous = _value;
            _value = value;
            UpdatePressed(magnitude);
            switch (m_Type)
            {
                case InputActionType.Button:
                    if (magnitude > 0f && _phase == InputActionPhase.Waiting)
                    {
                        Fire(InputActionPhase.Started);
                    }

                    if (magnitude >= ButtonControl.DefaultPressPoint && _phase == InputActionPhase.Started)
                    {
                        Fire(InputActionPhase.Performed);
                    }

                    if (magnitude <= 0f && inProgress)
                    {
                        Fire(InputActionPhase.Canceled);
                    }

                    break;
                case InputActionType.PassThrough:
                    Fire(InputActionPhase.Performed);
                    if (magnitude <= 0f && _phase == InputActionPhase.Performed)
                    {
                        _phase = InputActionPhase.Waiting;
                    }

                    break;
                default:
                    if (magnitude > 0f)
                    {
                        bool starting = _phase == InputActionPhase.Waiting;
                        if (starting)
                        {
                            Fire(InputActionPhase.Started);
                        }

                        if (_phase == InputActionPhase.Started || (_phase == InputActionPhase.Performed && !Equals(value, previous)))
                        {
                            Fire(InputActionPhase.Performed);
                        }
                    }
                    else if (inProgress)
                    {
                        Fire(InputActionPhase.Canceled);
                    }

                    break;
            }
        }

        private void UpdatePressed(float magnitude)
        {
            if (!_pressed && magnitude >= ButtonControl.DefaultPressPoint)
            {
                _pressed = true;
                _pressFrame = InputSystem.InputFrame;
            }
            else if (_pressed && magnitude < ReleasePoint)
            {
                _pressed = false;
                _releaseFrame = InputSystem.InputFrame;
            }
        }

        private void Fire(InputActionPhase phase)
        {
            if (!_enabled)
            {
                return;
            }

            _phase = phase;
            Action<CallbackContext> handlers = phase == InputActionPhase.Started ? started : phase == InputActionPhase.Performed ? performed : canceled;
            if (handlers != null)
            {
                var context = new CallbackContext(this, _control, phase);
                foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
                {
                    try
                    {
                        handler(context);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            if (_phase == InputActionPhase.Canceled)
            {
                _phase = InputActionPhase.Waiting;
            }
        }

        /// <summary>
        /// The value, actuation and control of the most actuated binding (a composite counts as one).
        /// </summary>
        private void Evaluate(out object value, out float magnitude, out InputControl control)
        {
            value = null;
            magnitude = 0f;
            control = null;
            InputBinding[] all = BindingsCopy();
            for (int n = 0; n < all.Length; n++)
            {
                InputBinding binding = all[n];
                object bindingValue;
                float bindingMagnitude;
                InputControl bindingControl;
                if (binding.isComposite)
                {
                    var parts = new List<InputBinding>();
                    while (n + 1 < all.Length && all[n + 1].isPartOfComposite)
                    {
                        parts.Add(all[++n]);
                    }

                    CompositeBindings.Evaluate(this, binding, parts, out bindingValue, out bindingMagnitude, out bindingControl);
                }
                else if (binding.isPartOfComposite)
                {
                    continue;
                }
                else
                {
                    bindingControl = MostActuated(InputControlPath.Resolve(binding.effectivePath), out bindingMagnitude);
                    bindingValue = bindingControl?.ReadValueAsObject();
                }

                if (bindingControl != null && (control == null || bindingMagnitude > magnitude))
                {
                    value = bindingValue;
                    magnitude = bindingMagnitude;
                    control = bindingControl;
                }
            }
        }

        internal static InputControl MostActuated(IEnumerable<InputControl> controls, out float magnitude)
        {
            InputControl best = null;
            magnitude = 0f;
            foreach (InputControl candidate in controls)
            {
                float candidateMagnitude = candidate.EvaluateMagnitude();
                if (best == null || candidateMagnitude > magnitude)
                {
                    best = candidate;
                    magnitude = candidateMagnitude;
                }
            }

            return best;
        }

        public struct CallbackContext
        {
            private readonly InputAction _action;
            private readonly InputControl _control;
            private readonly InputActionPhase _phase;

            internal CallbackContext(InputAction action, InputControl control, InputActionPhase phase)
            {
                _action = action;
                _control = control;
                _phase = phase;
            }

            public InputAction action => _action;

            internal InputControl control => _control;

            internal InputActionPhase phase => _phase;

            internal bool performed => _phase == InputActionPhase.Performed;

            internal TValue ReadValue<TValue>() where TValue : struct => _action.ReadValue<TValue>();
        }
    }
}
