/*
 * Holds SFX reverb settings as a reusable asset and copies them onto an FMOD reverb DSP when
 * ApplyTo is called. The Range attributes limit only the Inspector sliders, and ApplyTo passes the
 * stored values through without clamping. Wet and dry levels are fixed in code rather than stored
 * on the asset.
 */
using FMOD;
using UnityEngine;

namespace Bralezo.Scripts.Audio
{
    /// <summary>
    /// Reusable scene-scale reverb settings backed by FMOD's DSP_TYPE.SFXREVERB.
    /// </summary>
    [CreateAssetMenu(
            fileName = "ReverbDefinition",
            menuName = "Bralezo/Audio/Reverb Definition"
    )]
    public sealed class ReverbDefinition : ScriptableObject
    {
        [Header("Timing")]
        [SerializeField]
        [Range(100f, 20000f)]
        [Tooltip("Reverb decay time in milliseconds.")]
        private float _decayTime = 1500f;

        [SerializeField]
        [Range(0f, 300f)]
        [Tooltip("Delay before the early reflections, in milliseconds.")]
        private float _earlyDelay = 7f;

        [SerializeField]
        [Range(0f, 100f)]
        [Tooltip("Delay before the late reverb, in milliseconds.")]
        private float _lateDelay = 11f;

        [Header("Tone")]
        [SerializeField]
        [Range(20f, 20000f)]
        [Tooltip("Reference frequency used by HF Decay Ratio.")]
        private float _hfReference = 5000f;

        /// <summary>
        /// Example: a 1500 ms decay at 83 percent gives high frequencies above the 5000 Hz
        /// reference about 1245 ms of decay.
        /// </summary>
        [SerializeField]
        [Range(10f, 100f)]
        [Tooltip(
                "High-frequency decay as a percentage of the main decay. "
                + "Lower values produce a darker reverb."
        )]
        private float _hfDecayRatio = 83f;

        [SerializeField]
        [Range(20f, 1000f)]
        private float _lowShelfFrequency = 250f;

        /// <summary>
        /// Gain in decibels applied below Low Shelf Frequency; 0 leaves the low end unchanged.
        /// </summary>
        [SerializeField]
        [Range(-36f, 12f)]
        private float _lowShelfGain = 0f;

        /// <summary>
        /// Frequency in hertz above which the reverb output is cut.
        /// </summary>
        [SerializeField]
        [Range(20f, 20000f)]
        private float _highCut = 14500f;

        [Header("Character")]
        [SerializeField]
        [Range(0f, 100f)]
        private float _diffusion = 100f;

        [SerializeField]
        [Range(0f, 100f)]
        private float _density = 100f;

        /// <summary>
        /// Percentage balance between early reflections and late reverb; 96 leans almost entirely
        /// on the late reverb.
        /// </summary>
        [SerializeField]
        [Range(0f, 100f)]
        private float _earlyLateMix = 96f;

        /// <summary>
        /// Casts each SFXREVERB enum member to its parameter index and sets the matching stored
        /// value. Applying a second definition to the same DSP therefore overwrites every parameter
        /// listed here.
        /// </summary>
        internal void ApplyTo(DSP reverbDsp)
        {
            reverbDsp.setParameterFloat(
                (int)DSP_SFXREVERB.DECAYTIME,
                _decayTime
            );

            reverbDsp.setParameterFloat(
                (int)DSP_SFXREVERB.EARLYDELAY,
                _earlyDelay
            );

            reverbDsp.setParameterFloat(
                (int)DSP_SFXREVERB.LATEDELAY,
                _lateDelay
            );

            reverbDsp.setParameterFloat(
                (int)DSP_SFXREVERB.HFREFERENCE,
                _hfReference
            );

            reverbDsp.setParameterFloat(
                (int)DSP_SFXREVERB.HFDECAYRATIO,
                _hfDecayRatio
            );

            reverbDsp.setParameterFloat(
                (int)DSP_SFXREVERB.DIFFUSION,
                _diffusion
            );

            reverbDsp.setParameterFloat(
                (int)DSP_SFXREVERB.DENSITY,
                _density
            );

            reverbDsp.setParameterFloat(
                (int)DSP_SFXREVERB.LOWSHELFFREQUENCY,
                _lowShelfFrequency
            );

            reverbDsp.setParameterFloat(
                (int)DSP_SFXREVERB.LOWSHELFGAIN,
                _lowShelfGain
            );

            reverbDsp.setParameterFloat(
                (int)DSP_SFXREVERB.HIGHCUT,
                _highCut
            );

            reverbDsp.setParameterFloat(
                (int)DSP_SFXREVERB.EARLYLATEMIX,
                _earlyLateMix
            );

            // Wet level is fixed at 0 dB, so the reverb passes at unity gain whatever the asset
            // holds.
            reverbDsp.setParameterFloat(
                (int)DSP_SFXREVERB.WETLEVEL,
                0f
            );

            // A dry level of -80 dB is the bottom of FMOD's range and effectively silences the
            // unprocessed input, so the DSP outputs reverb only.
            reverbDsp.setParameterFloat(
                (int)DSP_SFXREVERB.DRYLEVEL,
                -80f
            );
        }
    }
}
