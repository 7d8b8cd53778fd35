// Stand-in for the Input System's InputActionRebindingExtensions (working): binding overrides (apply, remove,
// save and load as JSON in the real format {"bindings":[{"action":"Map/Action","id":"...","path":"<Keyboard>/k",
// "interactions":"","processors":""}]}), binding display strings, composite parameter overrides, and
// interactive rebinding: a started RebindingOperation completes when a control of the expected kind is actuated
// (through the InputSystem hooks) or by InputSystem.CompleteRebind(path), applies the override to its target
// binding and calls OnComplete; actuating a canceling control (or the internal Cancel) calls OnCancel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        /// <summary>
        /// Pointer motion is too noisy to rebind to, as in the real operation.
        /// </summary>
        private static readonly string[] s_excludedByDefault = { "<Pointer>/position", "<Pointer>/delta" };

        public static void ApplyParameterOverride(this InputAction action, string name, PrimitiveValue value) =>
            action.SetParameter(name, value.ToSingle());

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            action.BindingAt(bindingIndex).overridePath = null;
            action.Refresh();
        }

        internal static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            action.BindingAt(bindingIndex).overridePath = path;
            action.Refresh();
        }

        public static void RemoveAllBindingOverrides(this InputActionAsset asset)
        {
            foreach (InputActionMap map in asset.actionMaps)
            {
                for (int i = 0; i < map.m_Bindings.Length; i++)
                {
                    map.m_Bindings[i].overridePath = null;
                }
            }

            Refresh(asset);
        }

        public static string SaveBindingOverridesAsJson(this InputActionAsset asset)
        {
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                writer.WriteStartObject();
                writer.WriteStartArray("bindings");
                foreach (InputActionMap map in asset.actionMaps)
                {
                    foreach (InputAction action in map.m_Actions)
                    {
                        foreach (InputBinding binding in action.BindingsCopy().Where(b => b.hasOverrides))
                        {
                            writer.WriteStartObject();
                            writer.WriteString("action", action.ToString());
                            writer.WriteString("id", binding.id);
                            writer.WriteString("path", binding.overridePath);
                            // Interactions and processors are always written as empty strings
                            // here, whereas the Input System saves the binding's actual
                            // interaction and processor overrides.
                            writer.WriteString("interactions", string.Empty);
                            writer.WriteString("processors", string.Empty);
                            writer.WriteEndObject();
                        }
                    }
                }

                writer.WriteEndArray();
                writer.WriteEndObject();
            }

            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// Restores overrides saved by SaveBindingOverridesAsJson, matching bindings by id; an empty text only
        /// removes the existing ones.
        /// </summary>
        public static void LoadBindingOverridesFromJson(this InputActionAsset asset, string json, bool removeExisting = true)
        {
            if (removeExisting)
            {
                asset.RemoveAllBindingOverrides();
            }

            if (string.IsNullOrWhiteSpace(json))
            {
                return;
            }

            using JsonDocument document = JsonDocument.Parse(json);
            if (!document.RootElement.TryGetProperty("bindings", out JsonElement entries))
            {
                return;
            }

            foreach (JsonElement entry in entries.EnumerateArray())
            {
                if (!entry.TryGetProperty("id", out JsonElement idText) || !Guid.TryParse(idText.GetString(), out Guid id) ||
                    !entry.TryGetProperty("path", out JsonElement path))
                {
                    continue;
                }

                foreach (InputActionMap map in asset.actionMaps)
                {
                    for (int i = 0; i < map.m_Bindings.Length; i++)
                    {
                        if (Guid.TryParse(map.m_Bindings[i].id, out Guid bindingId) && bindingId == id)
                        {
                            map.m_Bindings[i].overridePath = path.GetString();
                        }
                    }
                }
            }

            Refresh(asset);
        }

        /// <summary>
        /// The binding's effective control as a player reads it ("Space", "A"); a composite's parts joined by "/".
        /// </summary>
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = 0)
        {
            // The options argument is ignored in this stub, whereas the Input System uses it to
            // shape the string, for example to leave out interactions.
            InputBinding binding = action.BindingAt(bindingIndex);
            if (!binding.isComposite)
            {
                return InputControlPath.ToHumanReadableString(binding.effectivePath, true, true);
            }

            var parts = new List<string>();
            InputBinding[] all = action.BindingsCopy();
            for (int i = bindingIndex + 1; i < all.Length && all[i].isPartOfComposite; i++)
            {
                parts.Add(InputControlPath.ToHumanReadableString(all[i].effectivePath, true, true));
            }

            return string.Join("/", parts);
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            var operation = new RebindingOperation(action);
            return bindingIndex >= 0 ? operation.WithTargetBinding(bindingIndex) : operation;
        }

        private static void Refresh(InputActionAsset asset)
        {
            foreach (InputAction action in asset)
            {
                action.Refresh();
            }
        }

        public sealed class RebindingOperation : IDisposable
        {
            private readonly InputAction _action;
            private readonly List<string> _cancelPaths = new List<string>();
            private int _targetBinding = -1;
            private Action<RebindingOperation> _onComplete;
            private Action<RebindingOperation> _onCancel;

            internal RebindingOperation(InputAction action)
            {
                _action = action;
            }

            internal InputAction action => _action;

            internal InputControl selectedControl { get; private set; }

            internal bool started { get; private set; }

            internal bool completed { get; private set; }

            internal bool canceled { get; private set; }

            public RebindingOperation WithTargetBinding(int bindingIndex)
            {
                if (bindingIndex < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(bindingIndex));
                }

                _targetBinding = bindingIndex;
                return this;
            }

            public RebindingOperation WithCancelingThrough(string binding)
            {
                _cancelPaths.Add(binding);
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                _onComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                _onCancel = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                if (_action.enabled)
                {
                    throw new InvalidOperationException($"Cannot rebind action '{_action}' while it is enabled");
                }

                if (!started)
                {
                    started = true;
                    completed = false;
                    canceled = false;
                    InputSystem.Rebinds.Add(this);
                }

                return this;
            }

            /// <summary>
            /// Stops listening; no callback.
            /// </summary>
            public void Dispose()
            {
                started = false;
                InputSystem.Rebinds.Remove(this);
            }

            internal void Cancel()
            {
                if (!started)
                {
                    return;
                }

                Dispose();
                canceled = true;
                _onCancel?.Invoke(this);
            }

            /// <summary>
            /// Completes with the control at the path (as if actuated), or cancels if it is a canceling control.
            /// </summary>
            internal void CompleteWith(string path)
            {
                InputControl control = InputControlPath.Resolve(path).FirstOrDefault();
                if (control != null && _cancelPaths.Any(p => InputControlPath.Matches(p, control)))
                {
                    Cancel();
                    return;
                }

                Complete(control, control?.layoutPath ?? path);
            }

            /// <summary>
            /// Offers the controls that just changed: an actuated canceling control cancels; else the most actuated
            /// control of the expected kind completes the rebind.
            /// </summary>
            internal void OnControlsChanged(List<InputControl> changed)
            {
                const float threshold = 0.2f;
                List<InputControl> actuated = changed.Where(c => c.EvaluateMagnitude() >= threshold).ToList();
                if (actuated.Any(c => _cancelPaths.Any(p => InputControlPath.Matches(p, c))))
                {
                    Cancel();
                    return;
                }

                InputControl best = InputAction.MostActuated(actuated.Where(Accepts), out _);
                if (best != null)
                {
                    Complete(best, best.layoutPath);
                }
            }

            private void Complete(InputControl control, string path)
            {
                if (!started)
                {
                    return;
                }

                Dispose();
                int target = _targetBinding >= 0 ? _targetBinding : Array.FindIndex(_action.BindingsCopy(), b => !b.isComposite);
                _action.ApplyBindingOverride(target, path);
                selectedControl = control;
                completed = true;
                _onComplete?.Invoke(this);
            }

            /// <summary>
            /// Whether the control fits the target binding: a composite's part takes a button (an axis for 1DAxis),
            /// else the action's expected control type decides.
            /// </summary>
            private bool Accepts(InputControl control)
            {
                for (InputControl current = control; current != null; current = current.parent)
                {
                    if (s_excludedByDefault.Any(p => InputControlPath.Matches(p, current)))
                    {
                        return false;
                    }
                }

                string expected = _action.expectedControlType;
                InputBinding[] all = _action.BindingsCopy();
                if (_targetBinding >= 0 && _targetBinding < all.Length && all[_targetBinding].isPartOfComposite)
                {
                    int header = _targetBinding;
                    while (header > 0 && !all[header].isComposite)
                    {
                        header--;
                    }

                    expected = (all[header].effectivePath ?? string.Empty).StartsWith("1DAxis", StringComparison.OrdinalIgnoreCase) ? "Axis" : "Button";
                }
                else if (string.IsNullOrEmpty(expected) && _action.type == InputActionType.Button)
                {
                    expected = "Button";
                }

                switch ((expected ?? string.Empty).ToLowerInvariant())
                {
                    case "":
                        return true;
                    case "button":
                        return control is ButtonControl;
                    case "key":
                        return control is KeyControl;
                    case "axis":
                        return control is AxisControl;
                    case "vector2":
                    case "stick":
                    case "dpad":
                    case "delta":
                        return control is Vector2Control;
                    // An expected control type not listed above rejects every control here,
                    // whereas the Input System compares it with the control's layout and the
                    // layouts it is based on.
                    default:
                        return false;
                }
            }
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct PrimitiveValue
    {
        private readonly double _value;

        private PrimitiveValue(double value)
        {
            _value = value;
        }

        /// <summary>
        /// Only int converts to a PrimitiveValue in this stub, whereas the Input System's
        /// PrimitiveValue also converts implicitly from bool, float, double and the other primitive
        /// types.
        /// </summary>
        public static implicit operator PrimitiveValue(int value) => new PrimitiveValue(value);

        internal float ToSingle() => (float)_value;
    }
}
