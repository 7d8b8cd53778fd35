/*
 * Blends the weather from one profile to another over a set duration once Go is called. Each frame
 * it rewrites the ecosystem's weighted profile list and refreshes the weather weights and effects.
 */
using DistantLands.Cozy;
using DistantLands.Cozy.Data;
using UnityEngine;

namespace Bralezo.Scripts.Weather
{
    public class WeatherTransition : MonoBehaviour
    {
        [SerializeField]
        CozyWeather _cozy;
        [SerializeField]
        WeatherProfile _from;
        [SerializeField]
        WeatherProfile _to;
        [SerializeField]
        float _duration = 10f;

        CozyWeatherModule _weatherModule;
        float _countdown;
        float _value;

        // PRIVATE METHODS -----------------------------------------------------

        void Awake()
        {
            _weatherModule = _cozy.GetModule<CozyWeatherModule>();
        }

        public void Go()
        {
            _countdown = _duration;
            _value = 0f;
        }

        void Update()
        {
            if (_countdown <= 0f)
                return;

            // Advances by the fraction of the duration that has passed. With a duration of 10 and
            // a 0.1 s frame, the blend rises by 0.01.
            _value += Time.deltaTime / _duration;
            _countdown -= Time.deltaTime;
            Set(_value);
        }

        /// <summary>
        /// Can also be called directly, with 0 meaning all from and 1 meaning all to.
        /// </summary>
        public void Set(float t)
        {
            var weatherModule = _weatherModule;

            var w1 = 1 - t;

            // Replaced wholesale, so only the two profiles remain, weighted 1 - t and t.
            weatherModule.ecosystem.weightedWeatherProfiles.Clear();
            weatherModule.ecosystem.weightedWeatherProfiles.Add(new WeatherRelation { profile = _from, weight = w1 });
            weatherModule.ecosystem.weightedWeatherProfiles.Add(new WeatherRelation { profile = _to, weight = t });

            weatherModule.UpdateWeatherWeights();
            weatherModule.UpdateFXWeights();
        }
    }
}
