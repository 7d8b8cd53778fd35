/*
 * Owns the player's local settings for the session. A singleton lazily clones the build's default
 * settings asset, collects its values into a table keyed by LocalGameSetting, and binds each value
 * to PlayerPrefs. Binding first overwrites a value with whatever PlayerPrefs holds, using its
 * current value as the fallback. It then subscribes a callback that writes every later change
 * back. Other code reads values through RuntimeSettings or GetSetting, and the static
 * ActiveRunData's run count is persisted the same way under its own key.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.Analytics;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;

namespace Bralezo.Scripts.GameSettings
{
    /// <summary>
    /// Runs this script's event functions after those of scripts with a lower execution order.
    /// </summary>
    [DefaultExecutionOrder(10000000)]
    public class LocalGameSettings : SelfCreatingSingleton<LocalGameSettings>
    {
        /// <summary>
        /// Maps each setting id to its value reference; it is filled in SingletonAwake and only
        /// read afterwards, by GetSetting.
        /// </summary>
        private readonly Dictionary<LocalGameSetting, ValueReference> _settingsTable = new();
        
        public static LocalGameSettingsValues RuntimeSettings => Instance.RuntimeSettingsInternal;
        /// <summary>
        /// Created once and shared statically; its RunCount is bound to PlayerPrefs in
        /// SingletonAwake but is not part of _settingsTable, so GetSetting cannot return it.
        /// </summary>
        public static ActiveRunData ActiveRunData { get; } = new();

        private LocalGameSettingsValues _runtimeSettings;
        
        private LocalGameSettingsValues RuntimeSettingsInternal
        {
            get
            {
                // Instantiate clones the default asset, so runtime changes never modify the asset
                // itself; outside play mode nothing is created and null is returned.
                if (_runtimeSettings == null && Application.isPlaying)
                    _runtimeSettings = Instantiate(BuildSettings.Current.DefaultGameSettings);

                return _runtimeSettings;
            }
        }

        protected override void SingletonAwake()
        {
            // The table is handed to the runtime copy's LoadValueTable before anything is bound,
            // because binding walks the table's entries.
            RuntimeSettingsInternal.LoadValueTable(_settingsTable);
            BindGameSettings(_settingsTable);
            
            BindSetting("RunCount", ActiveRunData.RunCount);
        }

        private void BindGameSettings(Dictionary<LocalGameSetting, ValueReference> table)
        {
            foreach (var (setting, reference) in table)
            {
                // The enum name of each setting becomes the suffix of its PlayerPrefs key.
                BindSetting(setting.ToString(), reference);
            }
        }

        private void BindSetting(string key, ValueReference reference)
        {
            // Same format as GetPlayerPrefsKey: with prefix P, the key "RunCount" is stored as
            // "P_RunCount".
            var playerPrefsKey = BuildSettings.Current.PlayerPrefsPrefix + "_" + key;

            switch (reference)
            {
                case ValueReference<bool> boolReference:
                {
                    // Bools are stored as ints, with the current value (1 or 0) as the fallback
                    // when the key is absent; any stored value other than 1 reads as false.
                    var settingValue = PlayerPrefs.GetInt(playerPrefsKey, boolReference.Value ? 1 : 0) == 1;
                    boolReference.Set(settingValue);

                    // Subscribing only after Set means the initial load causes no write; every
                    // later change goes straight to PlayerPrefs.
                    boolReference.Subscribe(newValue => { PlayerPrefs.SetInt(playerPrefsKey, newValue ? 1 : 0); }, false);
                    break;
                }

                case ValueReference<int> intReference:
                {
                    var settingValue = PlayerPrefs.GetInt(playerPrefsKey, intReference.Value);
                    intReference.Set(settingValue);

                    intReference.Subscribe(newValue => { PlayerPrefs.SetInt(playerPrefsKey, newValue); }, false);
                    break;
                }

                case ValueReference<float> floatReference:
                {
                    var settingValue = PlayerPrefs.GetFloat(playerPrefsKey, floatReference.Value);
                    floatReference.Set(settingValue);

                    floatReference.Subscribe(newValue => { PlayerPrefs.SetFloat(playerPrefsKey, newValue); }, false);
                    break;
                }

                case ValueReference<string> stringReference:
                {
                    var settingValue = PlayerPrefs.GetString(playerPrefsKey, stringReference.Value);
                    stringReference.Set(settingValue);

                    stringReference.Subscribe(newValue => { PlayerPrefs.SetString(playerPrefsKey, newValue); }, false);
                    break;
                }

                // A null reference is skipped, so nothing is loaded or saved under that key.
                case null:
                    break;

                default:
                {
                    // Assets deriving from IdentifiableScriptableObject are saved by UniqueId and
                    // resolved on load through GlobalResources.
                    if (typeof(IdentifiableScriptableObject).IsAssignableFrom(reference.ValueType))
                    {
                        var defaultValue = (reference.RawValue as IdentifiableScriptableObject)?.UniqueId;
                        var resourceId = PlayerPrefs.GetString(playerPrefsKey, defaultValue);
                        var resource = BuildSettings.Current.GlobalResources.GetResource<IdentifiableScriptableObject>(resourceId);
                        // An unknown or stale id falls back to the value the reference already
                        // held.
                        if (resource == null)
                            resource = reference.RawValue as IdentifiableScriptableObject;

                        reference.RawValue = resource;
                        // Uses the untyped Subscribe and rereads RawValue in the callback, because
                        // the value type is only known at runtime.
                        reference.Subscribe(() =>
                        {
                            var rawValue = reference.RawValue;
                            PlayerPrefs.SetString(playerPrefsKey, (rawValue as IdentifiableScriptableObject)?.UniqueId);
                        }, false);
                    }

                    // Enums are stored as their integer value and rebuilt with Enum.ToObject; e.g.
                    // a stored 2 restores the member whose value is 2.
                    if (reference is ValueReference enumReference && reference.ValueType.IsEnum)
                    {
                        var settingValue = PlayerPrefs.GetInt(playerPrefsKey, (int)enumReference.RawValue);
                        enumReference.RawValue = System.Enum.ToObject(enumReference.ValueType, settingValue);
                        enumReference.Subscribe(() =>
                        {
                            var rawValue = enumReference.RawValue;
                            PlayerPrefs.SetInt(playerPrefsKey, (int)rawValue);
                        }, false);
                    }

                    break;
                }
            }
        }

        public static string GetPlayerPrefsKey(string key)
        {
            return BuildSettings.Current.PlayerPrefsPrefix + "_" + key;
        }

        /// <summary>
        /// Returns null both when the id has no entry and when the entry is not a T, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        public static T GetSetting<T>(LocalGameSetting settingId) where T : ValueReference
        {
            if (Instance._settingsTable.TryGetValue(settingId, out var reference))
            {
                return reference as T;
            }

            return null;
        }
        
        /// <summary>
        /// SubsystemRegistration runs when play mode starts, before the first scene loads, so a
        /// singleton left from an earlier session is cleared even with domain reload disabled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void InitOnPlayMode()
        {
            ResetSingleton();
        }
    }
}
