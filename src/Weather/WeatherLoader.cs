/*
 * On enable, switches on the weather system and sets a fixed time of day, atmosphere profile and
 * weather profile. It then raises the configured event.
 */
using DistantLands.Cozy;
using DistantLands.Cozy.Data;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Weather
{
    public class WeatherLoader : MonoBehaviour
    {
        [SerializeField]
        CozyWeather _cozy;
        [SerializeField]
        int _hour;
        [SerializeField]
        int _minute;
        [SerializeField]
        AtmosphereProfile _atmosphereProfile;
        [SerializeField]
        WeatherProfile _weatherProfile;
        [SerializeField]
        UnityEvent _onActivate;

        // PRIVATE METHODS -----------------------------------------------------

        void OnEnable()
        {
            _cozy.gameObject.SetActive(true);

            _cozy.timeModule.SetHour(_hour);
            _cozy.timeModule.SetMinute(_minute);
            _cozy.GetModule<CozyAtmosphereModule>().atmosphereProfile = _atmosphereProfile;
            _cozy.GetModule<CozyWeatherModule>().ecosystem.SetWeather(_weatherProfile, 0f);

            // Raised after the weather is set, so listeners see the new state.
            _onActivate?.Invoke();
        }
    }
}
