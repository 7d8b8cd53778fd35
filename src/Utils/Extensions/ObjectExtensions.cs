/*
 * Validity checks that respect Unity's overridden null for destroyed objects, plus network
 * variants that also require the ISpawnAware value to report IsSpawned.
 */
using Bralezo.Scripts.Utils.Network;

namespace Bralezo.Scripts.Utils.Extensions
{
    public static class ObjectExtensions
    {
        public static bool IsValidUnityObject(this object value)
        {
            // The UnityEngine.Object case must match first: a destroyed object is still a non-null
            // C# reference, and only Unity's == against null reports it gone.
            return value switch
            {
                UnityEngine.Object unityObject => unityObject != null, // handles Unity null override
                null                           => false,               // C# null
                _                              => true                 // pure C# object
            };
        }

        public static bool IsValidUnityObject<T>(this object value, out T typed)
        {
            // When value is not a T, including when it is null, the method returns false and sets
            // typed to default.
            if (value is T t)
            {
                typed = t;
                return IsValidUnityObject(t);
            }

            typed = default;
            return false;
        }

        public static bool IsValidNetworkObject<T>(this T value) where T : ISpawnAware
        {
            return IsValidUnityObject(value) && value.IsSpawned;
        }

        public static bool IsValidNetworkObject<T>(this object value, out T typed) where T : ISpawnAware
        {
            if (value is T t)
            {
                typed = t;
                return IsValidUnityObject(t) && t.IsSpawned;
            }

            typed = default;
            return false;
        }
    }
}
