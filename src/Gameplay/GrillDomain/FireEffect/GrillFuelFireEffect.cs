/*
 * Links a GrillFuel to the fire visuals. The fuel fraction becomes the brightness of every
 * IFireEffectComponent, and a change in burning state turns them on or off and raises matching
 * UnityEvents. The component list is rebuilt whenever the prefab setter's prefab changes. It
 * gathers components from the prefab's hierarchy plus the listed extra objects, and the new set is
 * snapped silently to the current on/off state.
 */
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.Environment;
using UnityEngine;
using UnityEngine.Events;
using Bralezo.Scripts.Utils;

namespace Bralezo.Scripts.Gameplay.GrillDomain.FireEffect
{
    [RequireComponent(typeof(GrillFuel))]
    public class GrillFuelFireEffect : MonoBehaviour
    {
        [SerializeField] private GodPrefabSetter _fireEffectPrefabSetter;
        [SerializeField] private GameObject[] _otherFireEffectComponents;
        [SerializeField] private UnityEvent _fireTurnedOnEvent;
        [SerializeField] private UnityEvent _fireTurnedOffEvent;

        private GrillFuel _grillFuel;
        private List<IFireEffectComponent> _fireEffectComponents = new();
        /// <summary>
        /// Starts true, so a first IsBurningChanged reporting burning is treated as no change and
        /// raises no event.
        /// </summary>
        private bool _isToggledOn = true;

        private void Awake()
        {
            _grillFuel = GetComponent<GrillFuel>();
            _grillFuel.FuelChanged += GrillFuel_FuelChanged;
            _grillFuel.IsBurningChanged += GrillFuel_IsBurningChanged;
            _fireEffectPrefabSetter.PrefabChanged += FireEffectPrefabSetter_PrefabChanged;
            UpdateFireEffectComponents(_fireEffectPrefabSetter.CurrentPrefab);
        }

        private void OnDestroy()
        {
            _grillFuel.FuelChanged -= GrillFuel_FuelChanged;
            _grillFuel.IsBurningChanged -= GrillFuel_IsBurningChanged;
            _fireEffectPrefabSetter.PrefabChanged -= FireEffectPrefabSetter_PrefabChanged;
        }

        private void GrillFuel_FuelChanged(GrillFuelChangedArgs args)
        {
            // Fuel over maximum gives the 0..1 level the components expect.
            SetComponentsIntensity(args.FuelAmount / args.MaxFuelAmount);
        }

        private void GrillFuel_IsBurningChanged(GrillBurningChangedArgs args)
        {
            // Repeated reports of the same state are dropped, so the on and off events fire only
            // on a real change.
            if (_isToggledOn == args.IsBurning)
            {
                return;
            }

            _isToggledOn = args.IsBurning;
            SetComponentsOnOff(args.IsBurning, args.IsSilentChange);
            if (args.IsBurning)
            {
                _fireTurnedOnEvent?.Invoke();
            }
            else
            {
                _fireTurnedOffEvent?.Invoke();
            }
        }

        private void FireEffectPrefabSetter_PrefabChanged(GameObject gameObject)
        {
            UpdateFireEffectComponents(gameObject);
        }

        private void UpdateFireEffectComponents(GameObject gameObject)
        {
            if (gameObject == null)
            {
                // With no prefab the list is null. Both Set methods then do nothing, so even the
                // extra objects stop getting updates.
                _fireEffectComponents = null;
                return;
            }

            _fireEffectComponents = gameObject.GetComponentsInChildren<IFireEffectComponent>().ToList();
            foreach (var otherFire in _otherFireEffectComponents)
            {
                // Looks only on each extra object itself, not its children. Objects without a
                // component are skipped.
                if (otherFire.TryGetComponent(out IFireEffectComponent fireEffectComponent))
                {
                    _fireEffectComponents.Add(fireEffectComponent);
                }
            }

            // Silent, so a swapped prefab shows the current state at once. Brightness is not
            // reapplied, so new components wait for the next FuelChanged.
            SetComponentsOnOff(_isToggledOn, true);
        }

        private void SetComponentsIntensity(float intensity)
        {
            if (_fireEffectComponents == null)
            {
                return;
            }

            foreach (var component in _fireEffectComponents)
            {
                component.SetBrightness(intensity);
            }
        }

        private void SetComponentsOnOff(bool isOn, bool isSilent)
        {
            if (_fireEffectComponents == null)
            {
                return;
            }

            foreach (var component in _fireEffectComponents)
            {
                component.TurnOnOff(isOn, isSilent);
            }
        }
    }
}
