// Stand-in for the Input System's composite bindings (working): "2DVector" (parts up/down/left/right, modes
// DigitalNormalized, Digital, Analog) and "1DAxis" (parts negative/positive, both held = 0). Parameters come from
// the header's path ("2DVector(mode=2)") or an action's ApplyParameterOverride ("2DVector:mode").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.InputSystem.Composites;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Composites
{
    public class Vector2Composite
    {
        public enum Mode
        {
            DigitalNormalized = 0,
            Digital = 1,
            Analog = 2,
        }

        internal static Vector2 Compute(float up, float down, float left, float right, Mode mode)
        {
            if (mode != Mode.Analog)
            {
                up = up >= ButtonControl.DefaultPressPoint ? 1f : 0f;
                down = down >= ButtonControl.DefaultPressPoint ? 1f : 0f;
                left = left >= ButtonControl.DefaultPressPoint ? 1f : 0f;
                right = right >= ButtonControl.DefaultPressPoint ? 1f : 0f;
            }

            var value = new Vector2(right - left, up - down);
            return mode == Mode.DigitalNormalized ? value.normalized : value;
        }
    }
}

namespace UnityEngine.InputSystem
{
    internal static class CompositeBindings
    {
        private static readonly HashSet<string> s_reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The composite's value (Vector2 or float), its actuation, and the most actuated part control.
        /// </summary>
        internal static void Evaluate(InputAction action, InputBinding header, List<InputBinding> parts, out object value, out float magnitude, out InputControl control)
        {
            string path = header.effectivePath ?? string.Empty;
            int open = path.IndexOf('(');
            string composite = (open < 0 ? path : path.Substring(0, open)).Trim();
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (open >= 0)
            {
                foreach (string pair in path.Substring(open + 1).TrimEnd(')').Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] keyValue = pair.Split('=');
                    parameters[keyValue[0].Trim()] = keyValue.Length > 1 ? keyValue[1].Trim() : string.Empty;
                }
            }

            float Parameter(string parameter, float fallback)
            {
                if (action.TryGetParameter(composite, parameter, out float overridden))
                {
                    return overridden;
                }

                return parameters.TryGetValue(parameter, out string text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed)
                    ? parsed
                    : fallback;
            }

            InputControl bestControl = null;
            float best = 0f;
            float Part(string partName)
            {
                float partMagnitude = 0f;
                foreach (InputBinding part in parts.Where(p => string.Equals(p.name, partName, StringComparison.OrdinalIgnoreCase)))
                {
                    InputControl partControl = InputAction.MostActuated(InputControlPath.Resolve(part.effectivePath), out float m);
                    if (partControl != null && (bestControl == null || m > best))
                    {
                        bestControl = partControl;
                        best = m;
                    }

                    partMagnitude = Mathf.Max(partMagnitude, m);
                }

                return partMagnitude;
            }

            switch (composite.ToLowerInvariant())
            {
                case "2dvector":
                case "dpad":
                    var mode = (Vector2Composite.Mode)(int)Parameter("mode", (float)Vector2Composite.Mode.DigitalNormalized);
                    Vector2 vector = Vector2Composite.Compute(Part("up"), Part("down"), Part("left"), Part("right"), mode);
                    value = vector;
                    magnitude = vector.magnitude;
                    control = bestControl;
                    break;
                case "1daxis":
                case "axis":
                    float negative = Part("negative");
                    float positive = Part("positive");
                    // Unity's 1DAxis also takes minValue, maxValue and whichSideWins parameters.
                    // This stub reads none of them, so both sides held always give 0, and the
                    // result is the plain difference of the two part magnitudes.
                    float axis = negative > 0f && positive > 0f ? 0f : positive - negative;
                    value = axis;
                    magnitude = Mathf.Abs(axis);
                    control = bestControl;
                    break;
                default:
                    if (s_reported.Add(composite))
                    {
                        Debug.LogError($"Composite '{composite}' of action '{action}' is not supported.");
                    }

                    value = null;
                    magnitude = 0f;
                    control = null;
                    break;
            }
        }
    }
}
