/*
 * Makes the Photon Recorder capture through FmodMonoAudioInReader on the microphone chosen in the
 * game settings. It switches device and restarts recording whenever those settings change.
 */
using FMODUnity;
using SettingsMenu = Bralezo.Scripts.Menus.SettingsMenu;
using Photon.Voice;
using Photon.Voice.Unity;
using UnityEngine;
using Recorder = Photon.Voice.Unity.Recorder;

namespace Bralezo.Scripts.Audio.VoiceChat
{
    [RequireComponent(typeof(Recorder))]
    public class RecorderMicrophoneSetter : VoiceComponent
    {
        private Recorder _recorder;

        protected override void Awake()
        {
            base.Awake();
            
            _recorder = GetComponent<Recorder>();
            _recorder.SourceType = Recorder.InputSourceType.Factory;
            // The factory reads MicrophoneDevice when it runs, not when it is assigned, so it
            // opens the device set on the next line or any later one.
            _recorder.InputFactory = () => new FmodMonoAudioInReader(RuntimeManager.CoreSystem, _recorder.MicrophoneDevice.IDInt, Logger);
            _recorder.MicrophoneDevice = SettingsMenu.GlobalGameSettings.SelectedMicrophone.PhotonDevice;
            
            SettingsMenu.GlobalGameSettings.GameSettingsChanged += GameSettings_Changed;
        }

        private void OnDestroy()
        {
            SettingsMenu.GlobalGameSettings.GameSettingsChanged -= GameSettings_Changed;
        }

        private void GameSettings_Changed()
        {
            _recorder.MicrophoneDevice = SettingsMenu.GlobalGameSettings.SelectedMicrophone.PhotonDevice;
            // A restart makes the recorder call the factory again with the new device; this runs
            // on every settings change, even when the microphone is unchanged.
            _recorder.RestartRecording();
            Debug.Log("Mic changed to " + SettingsMenu.GlobalGameSettings.SelectedMicrophone.DisplayName);
        }
    }
}
