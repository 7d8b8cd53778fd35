/*
 * Console commands that hide or show all UI through RecordingUiVisibility; the toggle command and
 * showui both go through SetHiddenUi, which returns a status message.
 */
using Bralezo.Scripts.Trailer;
using QFSW.QC;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    public static class DebugConsoleUiCommands
    {
        [Command("ui", "Toggles all UI on and off")]
        public static string ToggleHiddenUi() =>
            SetHiddenUi(!RecordingUiVisibility.IsHidden);

        public static string SetHiddenUi(bool hidden)
        {
            RecordingUiVisibility.SetHidden(hidden);
            return hidden
                ? "All UI hidden. Open the console and type showui to restore it."
                : "UI restored.";
        }

        [Command("showui", "Shows all UI again after using hideui")]
        public static string ShowUi() => SetHiddenUi(false);
    }
}
