/*
 * Forwards the current god's light and dark HUD palette colours to two inspector-assigned
 * UnityEvents each time GameManager's current god changes.
 */
using System;
using Bralezo.Scripts.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.UI
{
    public class GodColorListener : MonoBehaviour
    {
        [FormerlySerializedAs("_onUiColorChanged")] [SerializeField] private UnityEvent<Color> _onUiLightColorChanged;
        [SerializeField] private UnityEvent<Color> _onUiDarkColorChanged;
        void Awake()
        {
            // Subscribed in Awake and removed only in OnDestroy, so colours keep updating while
            // the component is disabled; GameManager.God must exist at Awake.
            GameManager.God.CurrentGod.Subscribe(Refresh, true);
        }

        void OnDestroy()
        {
            // The null-conditional tolerates GameManager.God being null at destroy time.
            GameManager.God?.CurrentGod.Unsubscribe(Refresh);
        }

        void Refresh(Gods god)
        {
            // Does nothing when there is no GameHUD, because the palettes are read from it.
            if (GameHUD.Instance == null) return;
            // The light event receives the light palette colour and the dark event receives the
            // dark one.
            _onUiLightColorChanged?.Invoke(GameHUD.Instance.UiColorsLight.GodColors[god]);
            _onUiDarkColorChanged?.Invoke(GameHUD.Instance.UiColorsDark.GodColors[god]);
        }
    }
}
