// Stand-in for the Input System's InputSystem class (working): holds the devices (a keyboard, a mouse and a
// gamepad), and when a control changes, updates its press state, switches the players' control scheme, drives
// every enabled action bound to it and offers it to a running interactive rebind.
// Internal hooks, for the tests and the host to act as the player (paths as in bindings, e.g. "<Keyboard>/space",
// "<Gamepad>/leftStick", "<Mouse>/delta"): Press, Release, PressAndRelease, Set (float or Vector2),
// FindControl, CompleteRebind (finishes the running rebind with a named control) and ResetState.
// A change made between frames counts for the next frame (wasPressedThisFrame, a delta's one-frame value),
// as the real system processes its queued events at the start of a frame; callbacks run at once.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        internal static readonly List<InputDevice> Devices = new List<InputDevice>();
        internal static readonly List<InputAction> EnabledActions = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> Rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();
        internal static readonly List<PlayerInput> PlayerInputs = new List<PlayerInput>();

        static InputSystem()
        {
            Devices.Add(new Keyboard());
            Devices.Add(new Mouse());
            Devices.Add(new Gamepad());
            EngineLoop.Resetting += ResetState;
        }

        /// <summary>
        /// The frame a change made now belongs to: the next one, whose Update sees it first.
        /// </summary>
        internal static int InputFrame => Time.frameCount + 1;

        internal static TDevice GetDevice<TDevice>() where TDevice : InputDevice => Devices.OfType<TDevice>().FirstOrDefault();

        internal static InputControl FindControl(string path) =>
            InputControlPath.Resolve(path).FirstOrDefault() ?? throw new ArgumentException($"No control matches '{path}'.", nameof(path));

        internal static void Press(string path) => Set(path, 1f);

        internal static void Release(string path) => Set(path, 0f);

        /// <summary>
        /// A press and a release before the next frame: the frame sees wasPressedThisFrame, actions perform.
        /// </summary>
        internal static void PressAndRelease(string path)
        {
            Press(path);
            Release(path);
        }

        internal static void Set(string path, float value)
        {
            if (!(FindControl(path) is AxisControl axis))
            {
                throw new ArgumentException($"'{path}' is not a button or axis control.", nameof(path));
            }

            axis.SetValue(value);
        }

        internal static void Set(string path, Vector2 value)
        {
            if (!(FindControl(path) is Vector2Control vector))
            {
                throw new ArgumentException($"'{path}' is not a Vector2 control.", nameof(path));
            }

            vector.SetValue(value);
        }

        /// <summary>
        /// Finishes the running interactive rebind as if the control at the path had been actuated.
        /// </summary>
        internal static void CompleteRebind(string path)
        {
            InputActionRebindingExtensions.RebindingOperation operation = Rebinds.LastOrDefault() ??
                throw new InvalidOperationException("No interactive rebind is running.");
            operation.CompleteWith(path);
        }

        /// <summary>
        /// Releases every control and forgets enabled actions, rebinds and players, without callbacks (raised by
        /// EngineLoop.Reset).
        /// </summary>
        internal static void ResetState()
        {
            foreach (InputAction action in EnabledActions.ToList())
            {
                action.ForgetState();
            }

            EnabledActions.Clear();
            Rebinds.Clear();
            PlayerInputs.Clear();
            foreach (InputDevice device in Devices)
            {
                device.ResetState();
            }
        }

        /// <summary>
        /// Called after a control's value changed: the whole top-level control it belongs to counts as changed
        /// (a stick with its axes and directions).
        /// </summary>
        internal static void Changed(InputControl control)
        {
            InputControl top = control;
            while (!(top.parent is InputDevice))
            {
                top = top.parent;
            }

            List<InputControl> changed = top.SelfAndDescendants().ToList();
            foreach (ButtonControl button in changed.OfType<ButtonControl>())
            {
                button.UpdatePressState();
            }

            if (changed.Any(c => c.EvaluateMagnitude() > 0f))
            {
                foreach (PlayerInput player in PlayerInputs.ToList())
                {
                    player.DeviceUsed(top.device);
                }
            }

            foreach (InputAction action in EnabledActions.ToList())
            {
                if (action.enabled && action.IsBoundToAny(changed))
                {
                    action.Process();
                }
            }

            foreach (InputActionRebindingExtensions.RebindingOperation operation in Rebinds.ToList())
            {
                operation.OnControlsChanged(changed);
            }
        }
    }
}
