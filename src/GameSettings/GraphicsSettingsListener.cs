/*
 * Applies the player's runtime settings to the engine. While enabled it subscribes to the vsync,
 * resolution, graphics preset and frame-rate values in LocalGameSettings.RuntimeSettings, and it
 * unsubscribes when disabled. Each handler pushes its new value into Unity's Application,
 * QualitySettings or Screen, or into the main camera's URP data. The handlers keep no state of
 * their own. The resolution handler can write back to the very setting it listens to when the
 * stored id matches no supported resolution.
 */
using System;
using System.Linq;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Bralezo.Scripts.GameSettings
{
    public class GraphicsSettingsListener : MonoBehaviour
    {
        /// <summary>
        /// Camera whose URP additional data receives the preset's shadow, post-processing and
        /// anti-aliasing flags; when it is unassigned the whole preset is ignored, quality level
        /// included.
        /// </summary>
        [SerializeField] private Camera _mainCamera;
        
        private void OnEnable()
        {
            // Initial settings
            LocalGameSettings.RuntimeSettings.VSyncEnabled.Subscribe(OnVSyncChanged, true);
            LocalGameSettings.RuntimeSettings.DisplayResolution.Subscribe(OnDisplayResolutionChanged, true);
            LocalGameSettings.RuntimeSettings.GraphicsSettings.Subscribe(OnGraphicsSettingsChanged, true);
            LocalGameSettings.RuntimeSettings.MaxFrameRate.Subscribe(OnMaxFramerateChanged, true);
        }

        /// <summary>
        /// Must mirror OnEnable with the same method groups, otherwise the settings values keep
        /// references to this component after it is disabled.
        /// </summary>
        private void OnDisable()
        {
            LocalGameSettings.RuntimeSettings.VSyncEnabled.Unsubscribe(OnVSyncChanged);
            LocalGameSettings.RuntimeSettings.DisplayResolution.Unsubscribe(OnDisplayResolutionChanged);
            LocalGameSettings.RuntimeSettings.GraphicsSettings.Unsubscribe(OnGraphicsSettingsChanged);
            LocalGameSettings.RuntimeSettings.MaxFrameRate.Unsubscribe(OnMaxFramerateChanged);
        }

        private void OnMaxFramerateChanged(float frameRate)
        {
            // Rounds to the nearest whole frame rate, e.g. 59.6 becomes 60.
            Application.targetFrameRate = Mathf.RoundToInt(frameRate);
        }

        private void OnVSyncChanged(bool vsyncEnabled)
        {
            // Unity ignores Application.targetFrameRate while vSyncCount is non-zero on most
            // platforms, so the max frame rate only takes effect with vsync off.
            QualitySettings.vSyncCount = vsyncEnabled ? 1 : 0;
        }

        private void OnDisplayResolutionChanged(string resolutionId)
        {
            // Keeps one entry per width and height, the one with the highest refresh rate, then
            // picks the entry whose pretty string equals the stored id; e.g. 1920x1080 listed at
            // 60 and 144 Hz survives only as the 144 Hz mode.
            var targetResolution = Screen.resolutions
                .GroupBy(resolution => new { resolution.width, resolution.height })
                .Select(group => group.OrderByDescending(resolution => resolution.refreshRateRatio.value).First())
                .FirstOrDefault(r => r.ToPrettyString() == resolutionId);

            // Resolution is a struct, so FirstOrDefault yields a default value, not null, when
            // nothing matches; comparing its string again detects the miss, and the setting is
            // then overwritten with the current screen resolution's string.
            if (targetResolution.ToPrettyString() != resolutionId)
            {
                var currentResolution = Screen.currentResolution;
                Debug.Log("Invalid resolution requested - resetting to active screen resolution " + currentResolution.ToPrettyString());
                LocalGameSettings.RuntimeSettings.DisplayResolution.Set(currentResolution.ToPrettyString());
                return;
            }
            
            // Skips SetResolution when width, height and refresh rate already match the current
            // mode, avoiding a redundant mode switch.
            if (targetResolution.width == Screen.currentResolution.width
                && targetResolution.height == Screen.currentResolution.height
                && targetResolution.refreshRateRatio.Equals(Screen.currentResolution.refreshRateRatio))
            {
                return;
            }
            
            Debug.Log($"Applying screen resolution: {targetResolution.width}x{targetResolution.height}x{targetResolution.refreshRateRatio}");
            
            // Always applies the borderless full-screen window mode, whatever the current
            // FullScreenMode is.
            Screen.SetResolution(targetResolution.width, targetResolution.height, FullScreenMode.FullScreenWindow, targetResolution.refreshRateRatio);
        }

        private void OnGraphicsSettingsChanged(GraphicsSettings graphicsSettings)
        {
            if (_mainCamera == null)
                return;
            
            var renderData = _mainCamera.GetUniversalAdditionalCameraData();

            // Passing true applies expensive changes immediately rather than deferring them.
            QualitySettings.SetQualityLevel(graphicsSettings.QualityLevelIndex, true);
            renderData.renderShadows = graphicsSettings.ShadowsEnabled;
            renderData.renderPostProcessing = graphicsSettings.PostProcessingEnabled;
            // Anti-aliasing is binary here: enabled maps to temporal AA, disabled to none.
            renderData.antialiasing = graphicsSettings.AntiAliasingEnabled ? AntialiasingMode.TemporalAntiAliasing : AntialiasingMode.None;
        }
    }
}
