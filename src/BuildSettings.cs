/*
 * Holds per-build configuration as a ScriptableObject asset, exposed through read-only properties.
 * Current lazily loads the asset named "BuildSettings" from a Resources folder, caches it, and
 * logs the loaded name. ResetStatics clears the cache at subsystem registration, so every play
 * session loads it again.
 */
using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Systems;
using UnityEngine;

namespace Bralezo.Scripts
{
    [CreateAssetMenu(menuName = "Bralezo/Configuration/Build Settings")]
    public class BuildSettings : ScriptableObject
    {
        private static BuildSettings _current;
        private const string AssetName = "BuildSettings";
        private const string EditorConfigurationAsset =
            "Assets/00_MainProject/Configs/BuildSettings/Unity Editor.asset";

        public static BuildSettings Current
        {
            get
            {
                // Unity's null check also treats a destroyed asset as missing. If Load finds
                // nothing, the cache stays null, so every access retries the load and logs an
                // empty name.
                if (_current == null)
                {
                    _current = Load();
                    Debug.Log($"[Bralezo BuildSettings] {_current?.name}");
                }

                return _current;
            }
        }

        public string BuildLabel => _buildLabel;
        public string PlayerPrefsPrefix => _playerPrefsPrefix;
        public LocalGameSettingsValues DefaultGameSettings => _defaultGameSettings;
        public ResourceBank GlobalResources => _globalResources;
        public bool UseSteamIntegration => _useSteamIntegration;
        public bool AllowCustomPlayerNames => _allowCustomPlayerNames;
        public bool EnableDeveloperShortcuts => _enableDeveloperShortcuts;
        public bool EnableQuantumConsole => _enableQuantumConsole;
        public string PhotonFusionAppId => _photonFusionAppId;
        public string PhotonVoiceAppId => _photonVoiceAppId;
        public int NumberOfRitualsToPlay => _numberOfRitualsToPlay;

        [SerializeField]
        private string _buildLabel = "development";

        [SerializeField]
        [Tooltip("Changing this will make players lose their settings.")]
        private string _playerPrefsPrefix = "dev";

        [SerializeField]
        private LocalGameSettingsValues _defaultGameSettings;

        [SerializeField]
        private ResourceBank _globalResources;

        [SerializeField]
        private bool _useSteamIntegration = true;

        [SerializeField]
        private bool _allowCustomPlayerNames = false;

        [SerializeField]
        private bool _enableDeveloperShortcuts = false;

        [SerializeField]
        private bool _enableQuantumConsole = false;

        [SerializeField]
        private string _photonFusionAppId;

        [SerializeField]
        private string _photonVoiceAppId;

        [SerializeField]
        private int _numberOfRitualsToPlay = 4;

        /// <summary>
        /// Reads from Resources by name and does not touch the cache, so it can return a different
        /// reference than Current.
        /// </summary>
        public static BuildSettings Load()
        {
            return Resources.Load<BuildSettings>(AssetName);
        }

        /// <summary>
        /// Runs before scene load when play starts, so a cached asset from an earlier editor
        /// session is not reused.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            _current = null;
        }
    }
}
