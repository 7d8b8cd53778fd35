/*
 * Sends the four volume settings to FMOD mixer buses while the component is enabled. Each setting
 * is subscribed on enable and unsubscribed on disable. Every change goes to SetFmodBusVolume with
 * that setting's bus path, which clamps the value to 0–1 and sets the bus volume.
 */
using FMODUnity;
using UnityEngine;

namespace Bralezo.Scripts.GameSettings
{
    public class LocalPlayerAudioSettings : MonoBehaviour
    {
        private void OnEnable()
        {
            LocalGameSettings.RuntimeSettings.MasterVolume.Subscribe(OnMasterVolumeChanged, true);
            LocalGameSettings.RuntimeSettings.SfxVolume.Subscribe(OnSfxVolumeChanged, true);
            LocalGameSettings.RuntimeSettings.AmbienceVolume.Subscribe(OnAmbienceVolumeChanged, true);
            LocalGameSettings.RuntimeSettings.MusicVolume.Subscribe(OnMusicVolumeChanged, true);
        }

        private void OnDisable()
        {
            LocalGameSettings.RuntimeSettings.MasterVolume.Unsubscribe(OnMasterVolumeChanged);
            LocalGameSettings.RuntimeSettings.SfxVolume.Unsubscribe(OnSfxVolumeChanged);
            LocalGameSettings.RuntimeSettings.AmbienceVolume.Unsubscribe(OnAmbienceVolumeChanged);
            LocalGameSettings.RuntimeSettings.MusicVolume.Unsubscribe(OnMusicVolumeChanged);
        }

        private void OnMasterVolumeChanged(float volume)
        {
            // bus:/ is FMOD's root master bus, so this volume scales the SFX, Ambience and Music
            // buses as well.
            SetFmodBusVolume("bus:/", volume);
        }

        private void OnSfxVolumeChanged(float volume)
        {
            SetFmodBusVolume("bus:/SFX", volume);
        }

        private void OnAmbienceVolumeChanged(float volume)
        {
            SetFmodBusVolume("bus:/Ambience", volume);
        }

        private void OnMusicVolumeChanged(float volume)
        {
            SetFmodBusVolume("bus:/Music", volume);
        }

        private void SetFmodBusVolume(string busId, float volume)
        {
            // Clamp01 keeps the gain in range: 1.4 becomes 1 and -0.2 becomes 0. FMOD treats a
            // linear volume of 1 as the bus's full level.
            RuntimeManager.GetBus(busId).setVolume(Mathf.Clamp01(volume));
        }
    }
}
