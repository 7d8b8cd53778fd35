/*
 * Swaps a decal projector's material between two assigned materials, following a boolean local
 * game setting. The setting is looked up and subscribed on each enable and unsubscribed on
 * disable. Each change then picks the true or false material.
 */
using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Bralezo.Scripts.Gameplay.Health.Blood
{
    public class LocalSettingDecalMaterialSwitcher : MonoBehaviour
    {
        [SerializeField] 
        private LocalGameSetting _settingId;
        
        [SerializeField] 
        private DecalProjector _decalProjector;
        
        [SerializeField] 
        private Material _falseValueMaterial;
        
        [SerializeField] 
        private Material _trueValueMaterial;

        private ValueReference<bool> _setting;

        private void OnEnable()
        {
            _setting = LocalGameSettings.GetSetting<ValueReference<bool>>(_settingId);
            // When the lookup yields null, nothing subscribes and the projector keeps whatever
            // material it already has.
            if (_setting != null)
            {
                _setting.Subscribe(OnSettingChanged, true);
            }
        }

        private void OnDisable()
        {
            if (_setting != null)
            {
                _setting.Unsubscribe(OnSettingChanged);
            }
        }

        private void OnSettingChanged(bool active)
        {
            // A true value selects _trueValueMaterial and false selects _falseValueMaterial.
            _decalProjector.material = active ? _trueValueMaterial : _falseValueMaterial;
        }
    }
}
