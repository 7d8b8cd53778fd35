// Stand-in for Distant Lands Cozy's weather sphere, its modules and profile types (plain: modules hold the
// time, atmosphere and weighted weather profiles set on them; no weather is simulated or drawn).
using System;
using System.Collections.Generic;
using DistantLands.Cozy.Data;
using UnityEngine;

namespace DistantLands.Cozy
{
    public class CozyWeather : MonoBehaviour
    {
        public CozyTimeModule timeModule;
        public List<CozyModule> modules = new List<CozyModule>();

        public T GetModule<T>() where T : CozyModule
        {
            foreach (CozyModule module in modules)
            {
                if (module is T found)
                {
                    return found;
                }
            }

            // Modules that were not listed are found on the weather object or its children.
            return GetComponentInChildren<T>(true);
        }
    }

    public abstract class CozyModule : MonoBehaviour
    {
    }

    public class CozyTimeModule : CozyModule
    {
        [SerializeField] private int _hour;
        [SerializeField] private int _minute;

        internal int Hour => _hour;

        internal int Minute => _minute;

        public void SetHour(int hour) => _hour = hour;

        public void SetMinute(int minute) => _minute = minute;
    }

    public class CozyAtmosphereModule : CozyModule
    {
        public AtmosphereProfile atmosphereProfile;
    }

    public class CozyWeatherModule : CozyModule
    {
        public CozyEcosystem ecosystem = new CozyEcosystem();

        public void UpdateWeatherWeights()
        {
        }

        public void UpdateFXWeights()
        {
        }
    }

    [Serializable]
    public class CozyEcosystem
    {
        public List<WeatherRelation> weightedWeatherProfiles = new List<WeatherRelation>();

        // The profile becomes the only weather, at full weight; the transition time is not simulated.
        public void SetWeather(WeatherProfile profile, float transitionTime)
        {
            weightedWeatherProfiles.Clear();
            weightedWeatherProfiles.Add(new WeatherRelation { profile = profile, weight = 1f });
        }
    }
}

namespace DistantLands.Cozy.Data
{
    public class AtmosphereProfile : ScriptableObject
    {
    }

    public class WeatherProfile : ScriptableObject
    {
    }

    [Serializable]
    public class WeatherRelation
    {
        public WeatherProfile profile;
        public float weight;
    }
}
