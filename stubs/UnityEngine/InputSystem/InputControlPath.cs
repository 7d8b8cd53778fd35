// Stand-in for the Input System's InputControlPath (working, internal): resolves binding paths
// ("<Keyboard>/space", "<Pointer>/delta", "/Gamepad/leftStick/x", "*/buttonSouth") to the connected devices'
// controls, and turns a path into a readable name ("Space", "A").
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    internal static class InputControlPath
    {
        private static readonly Dictionary<string, InputControl[]> s_resolved = new Dictionary<string, InputControl[]>(StringComparer.OrdinalIgnoreCase);

        internal static InputControl[] Resolve(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return Array.Empty<InputControl>();
            }

            // Results are cached per path and never dropped, so devices connected after a path's
            // first lookup are not found; the Input System searches the current devices on each
            // lookup.
            if (!s_resolved.TryGetValue(path, out InputControl[] controls))
            {
                controls = Find(path.Trim()).ToArray();
                s_resolved[path] = controls;
            }

            return controls;
        }

        internal static bool Matches(string path, InputControl control) => Array.IndexOf(Resolve(path), control) >= 0;

        /// <summary>
        /// A readable name: the display names from the device down ("Space", "Left Stick/Up"), short ones ("LS")
        /// where asked, and the device in brackets unless omitted ("Space [Keyboard]").
        /// </summary>
        internal static string ToHumanReadableString(string path, bool omitDevice, bool useShortNames)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            InputControl control = Resolve(path).FirstOrDefault();
            string text;
            string device;
            if (control != null)
            {
                var names = new List<string>();
                for (InputControl current = control; !(current is InputDevice); current = current.parent)
                {
                    names.Insert(0, useShortNames && current.shortDisplayName != null ? current.shortDisplayName : current.displayName);
                }

                text = string.Join("/", names);
                device = control.device.layouts[0];
            }
            else
            {
                // Not a control here: the last part of the path, capitalised.
                string last = path.Substring(path.LastIndexOf('/') + 1);
                text = last.Length > 0 ? char.ToUpperInvariant(last[0]) + last.Substring(1) : path;
                int end = path.IndexOf('>');
                device = path.StartsWith("<", StringComparison.Ordinal) && end > 0 ? path.Substring(1, end - 1) : null;
            }

            return omitDevice || device == null ? text : $"{text} [{device}]";
        }

        private static IEnumerable<InputControl> Find(string path)
        {
            string layout = null;
            string deviceName = null;
            string rest;
            if (path.StartsWith("<", StringComparison.Ordinal))
            {
                int end = path.IndexOf('>');
                if (end < 0)
                {
                    yield break;
                }

                layout = path.Substring(1, end - 1);
                rest = path.Substring(end + 1);
            }
            else if (path.StartsWith("*", StringComparison.Ordinal))
            {
                rest = path.Substring(1);
            }
            else if (path.StartsWith("/", StringComparison.Ordinal))
            {
                int slash = path.IndexOf('/', 1);
                deviceName = slash < 0 ? path.Substring(1) : path.Substring(1, slash - 1);
                rest = slash < 0 ? string.Empty : path.Substring(slash);
            }
            else
            {
                // Only paths starting with "<", "*" or "/" resolve here; others give no controls.
                yield break;
            }

            string[] parts = rest.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                yield break;
            }

            foreach (InputDevice device in InputSystem.Devices)
            {
                if ((layout != null && !device.HasLayout(layout)) ||
                    (deviceName != null && deviceName != "*" && !string.Equals(device.name, deviceName, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                InputControl control = device.FindChild(parts, 0);
                if (control != null)
                {
                    yield return control;
                }
            }
        }
    }
}
