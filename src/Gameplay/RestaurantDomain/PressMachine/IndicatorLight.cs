/*
 * Drives a status lamp by writing shader properties on one material of a renderer. SetStatus maps
 * each LightStatus to an on flag, a blink flag and, when the lamp is lit, an HDR color taken from
 * either the valid or the error color. Awake must run before SetStatus, because it caches the
 * material that the switch writes to.
 */
using Bralezo.Scripts.Audio;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain.PressMachine
{
    public class IndicatorLight : MonoBehaviour
    {
        /// <summary>
        /// Property IDs are looked up once per type, so each SetStatus call writes by integer ID
        /// instead of hashing the property name every time.
        /// </summary>
        private static readonly int LightOn = Shader.PropertyToID("_Light_On");
        private static readonly int BlinkingOn = Shader.PropertyToID("_Blinking_On");
        private static readonly int ColorOn = Shader.PropertyToID("_Color_On");

        [SerializeField] private Renderer _renderer;
        [SerializeField] private int _materialIndex;

        /// <summary>
        /// ColorUsage(true, true) allows alpha and HDR values, so the lit color can have an
        /// intensity above 1.
        /// </summary>
        [SerializeField, ColorUsage(true, true)]
        private Color _validColor;

        [SerializeField, ColorUsage(true, true)]
        private Color _errorColor;

        private Material _material;

        [SerializeField] private BaseSoundEvent _lightFlickSound;

        public enum LightStatus : byte
        {
            Off,
            Valid,
            ValidBlinking,
            Error,
            ErrorBlinking,
        }

        void Awake()
        {
            // Renderer.materials returns per-renderer material instances, so these writes affect
            // only this lamp. _materialIndex must be within the renderer's material count.
            _material = _renderer.materials[_materialIndex];
        }

        public void SetStatus(LightStatus lightStatus)
        {
            switch (lightStatus)
            {
                case LightStatus.Off:
                    // Off leaves the color as it was. Every lit case sets a color first, so an old
                    // color is never shown when the lamp turns back on.
                    _material.SetInt(LightOn, 0);
                    _material.SetInt(BlinkingOn, 0);
                    break;

                case LightStatus.Error:
                    _material.SetColor(ColorOn, _errorColor);
                    _material.SetInt(LightOn, 1);
                    _material.SetInt(BlinkingOn, 0);
                    break;

                case LightStatus.Valid:
                    _material.SetColor(ColorOn, _validColor);
                    _material.SetInt(LightOn, 1);
                    _material.SetInt(BlinkingOn, 0);
                    break;

                case LightStatus.ErrorBlinking:
                    _material.SetColor(ColorOn, _errorColor);
                    _material.SetInt(LightOn, 1);
                    _material.SetInt(BlinkingOn, 1);
                    break;

                case LightStatus.ValidBlinking:
                    _material.SetColor(ColorOn, _validColor);
                    _material.SetInt(LightOn, 1);
                    _material.SetInt(BlinkingOn, 1);
                    break;
            }
        }
    }
}
