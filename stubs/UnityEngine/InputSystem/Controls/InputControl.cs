// Stand-in for the Input System's controls (working): InputControl and its value kinds (axis, button, key,
// Vector2, stick, delta, d-pad). A control holds the value a test or the host sets through the internal hooks;
// derived controls (a stick's x/up, a d-pad's x) read and write through their parent. Names and paths follow
// the real layouts: "/Keyboard/space", "<Gamepad>/leftStick/x".
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        private readonly List<InputControl> _children = new List<InputControl>();

        internal InputControl(string name, string displayName, string shortDisplayName = null, params string[] aliases)
        {
            this.name = name;
            this.displayName = displayName;
            this.shortDisplayName = shortDisplayName;
            this.aliases = aliases;
        }

        internal string name { get; }

        internal string displayName { get; }

        internal string shortDisplayName { get; }

        internal string[] aliases { get; }

        internal InputControl parent { get; private set; }

        internal InputDevice device => this as InputDevice ?? parent?.device;

        internal IReadOnlyList<InputControl> children => _children;

        /// <summary>
        /// The control's full path, e.g. "/Keyboard/space".
        /// </summary>
        internal string path => parent == null ? "/" + name : parent.path + "/" + name;

        /// <summary>
        /// The path below the device, e.g. "leftStick/x".
        /// </summary>
        internal string relativePath => parent == null || parent is InputDevice ? name : parent.relativePath + "/" + name;

        /// <summary>
        /// The path by device layout, as interactive rebinding writes it, e.g. "&lt;Gamepad&gt;/buttonSouth".
        /// </summary>
        internal string layoutPath => "<" + device.layouts[0] + ">/" + relativePath;

        internal abstract object ReadValueAsObject();

        internal abstract float EvaluateMagnitude();

        internal virtual void ResetState()
        {
            foreach (InputControl child in _children)
            {
                child.ResetState();
            }
        }

        internal TControl Add<TControl>(TControl child) where TControl : InputControl
        {
            child.parent = this;
            _children.Add(child);
            return child;
        }

        internal IEnumerable<InputControl> SelfAndDescendants() => new[] { this }.Concat(_children.SelectMany(c => c.SelfAndDescendants()));

        internal bool HasName(string text) =>
            string.Equals(name, text, StringComparison.OrdinalIgnoreCase) ||
            aliases.Any(a => string.Equals(a, text, StringComparison.OrdinalIgnoreCase));

        internal InputControl FindChild(string[] parts, int index)
        {
            if (index == parts.Length)
            {
                return this;
            }

            InputControl child = _children.FirstOrDefault(c => c.HasName(parts[index]));
            return child?.FindChild(parts, index + 1);
        }

        public override string ToString() => $"{GetType().Name}:{path}";
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal InputControl(string name, string displayName, string shortDisplayName = null, params string[] aliases)
            : base(name, displayName, shortDisplayName, aliases)
        {
        }

        public TValue ReadValue() => ReadValueCore();

        internal abstract TValue ReadValueCore();

        internal override object ReadValueAsObject() => ReadValueCore();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        private float _value;
        private Func<float> _source;
        private Action<float> _sink;
        private bool _transient;
        private int _frame;

        internal AxisControl(string name, string displayName, string shortDisplayName = null, params string[] aliases)
            : base(name, displayName, shortDisplayName, aliases)
        {
        }

        /// <summary>
        /// Makes this a control computed from others (a stick's up, a d-pad's x); writing it writes them.
        /// </summary>
        internal AxisControl Derived(Func<float> source, Action<float> sink)
        {
            _source = source;
            _sink = sink;
            return this;
        }

        /// <summary>
        /// Makes the value last for one frame only, as a mouse delta does.
        /// </summary>
        internal void MakeTransient() => _transient = true;

        internal override float ReadValueCore()
        {
            if (_source != null)
            {
                return _source();
            }

            return _transient && Time.frameCount > _frame ? 0f : _value;
        }

        internal override float EvaluateMagnitude() => Mathf.Abs(ReadValueCore());

        /// <summary>
        /// Sets the value and lets the actions bound to this control react (internal hook for tests and the host).
        /// </summary>
        internal void SetValue(float value)
        {
            Store(value);
            InputSystem.Changed(this);
        }

        internal void Store(float value)
        {
            if (_source != null)
            {
                _sink(value);
                return;
            }

            _value = value;
            _frame = InputSystem.InputFrame;
        }

        internal override void ResetState()
        {
            _value = 0f;
            base.ResetState();
        }
    }

    public class ButtonControl : AxisControl
    {
        internal const float DefaultPressPoint = 0.5f;

        private bool _pressed;
        private int _pressFrame = -1;
        private int _releaseFrame = -1;

        internal ButtonControl(string name, string displayName, string shortDisplayName = null, params string[] aliases)
            : base(name, displayName, shortDisplayName, aliases)
        {
        }

        public bool isPressed => ReadValue() >= DefaultPressPoint;

        public bool wasPressedThisFrame => _pressFrame == Time.frameCount;

        internal bool wasReleasedThisFrame => _releaseFrame == Time.frameCount;

        internal void Press() => SetValue(1f);

        internal void Release() => SetValue(0f);

        /// <summary>
        /// Records a press or release for wasPressedThisFrame/wasReleasedThisFrame, after a change.
        /// </summary>
        internal void UpdatePressState()
        {
            bool pressed = isPressed;
            if (pressed == _pressed)
            {
                return;
            }

            _pressed = pressed;
            if (pressed)
            {
                _pressFrame = InputSystem.InputFrame;
            }
            else
            {
                _releaseFrame = InputSystem.InputFrame;
            }
        }

        internal override void ResetState()
        {
            _pressed = false;
            _pressFrame = -1;
            _releaseFrame = -1;
            base.ResetState();
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key, string name, string displayName)
            : base(name, displayName)
        {
            keyCode = key;
        }

        internal Key keyCode { get; }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2Control(string name, string displayName, string shortDisplayName = null)
            : base(name, displayName, shortDisplayName)
        {
            x = Add(new AxisControl("x", "X"));
            y = Add(new AxisControl("y", "Y"));
        }

        internal AxisControl x { get; }

        internal AxisControl y { get; }

        internal override Vector2 ReadValueCore() => new Vector2(x.ReadValue(), y.ReadValue());

        internal override float EvaluateMagnitude() => ReadValueCore().magnitude;

        /// <summary>
        /// Sets the value and lets the actions bound to this control react (internal hook for tests and the host).
        /// </summary>
        internal void SetValue(Vector2 value)
        {
            x.Store(value.x);
            y.Store(value.y);
            InputSystem.Changed(this);
        }

        /// <summary>
        /// Adds up/down/left/right buttons computed from x and y, as sticks and deltas have.
        /// </summary>
        internal void AddDirections()
        {
            Add(new ButtonControl("up", "Up")).Derived(() => Mathf.Max(y.ReadValue(), 0f), v => y.Store(v));
            Add(new ButtonControl("down", "Down")).Derived(() => Mathf.Max(-y.ReadValue(), 0f), v => y.Store(-v));
            Add(new ButtonControl("left", "Left")).Derived(() => Mathf.Max(-x.ReadValue(), 0f), v => x.Store(-v));
            Add(new ButtonControl("right", "Right")).Derived(() => Mathf.Max(x.ReadValue(), 0f), v => x.Store(v));
        }
    }

    public class StickControl : Vector2Control
    {
        internal StickControl(string name, string displayName, string shortDisplayName)
            : base(name, displayName, shortDisplayName)
        {
            AddDirections();
        }
    }

    /// <summary>
    /// A per-frame motion (mouse delta, scroll): a value set between frames is read during the next frame only.
    /// </summary>
    public class DeltaControl : Vector2Control
    {
        internal DeltaControl(string name, string displayName)
            : base(name, displayName)
        {
            x.MakeTransient();
            y.MakeTransient();
            AddDirections();
        }
    }

    /// <summary>
    /// A d-pad: four buttons, with x and y computed from them.
    /// </summary>
    internal sealed class DpadControl : Vector2Control
    {
        internal DpadControl(string name, string displayName)
            : base(name, displayName)
        {
            ButtonControl up = Add(new ButtonControl("up", "Up"));
            ButtonControl down = Add(new ButtonControl("down", "Down"));
            ButtonControl left = Add(new ButtonControl("left", "Left"));
            ButtonControl right = Add(new ButtonControl("right", "Right"));
            x.Derived(() => right.ReadValue() - left.ReadValue(), v =>
            {
                right.Store(Mathf.Max(v, 0f));
                left.Store(Mathf.Max(-v, 0f));
            });
            y.Derived(() => up.ReadValue() - down.ReadValue(), v =>
            {
                up.Store(Mathf.Max(v, 0f));
                down.Store(Mathf.Max(-v, 0f));
            });
        }
    }
}
