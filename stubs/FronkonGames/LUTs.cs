// Stand-in for FronkonGames LUTs' effect classes, volume overrides and LUT profiles as the demo scripts use
// them (plain: a volume holds its intensity and profile; nothing is drawn).
using UnityEngine;
using UnityEngine.Rendering;

namespace FronkonGames.LUTs
{
    /// <summary>
    /// What every theme's volume holds: its intensity and its LUT profile.
    /// </summary>
    public abstract class LutVolume<TProfile> : VolumeComponent where TProfile : ScriptableObject
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(1f, 0f, 1f);
        public VolumeParameter<TProfile> profile = new VolumeParameter<TProfile>();

        public void Reset()
        {
            intensity.value = 1f;
            profile.value = null;
        }
    }
}

namespace FronkonGames.LUTs.Anime
{
    public static class Anime
    {
        public const string ShaderName = "Hidden/Fronkon Games/LUTs/Anime URP";

        // No render pipeline runs here, so the effect's render feature is never installed.
        public static bool IsInRenderFeatures() => false;
    }

    public class AnimeVolume : LutVolume<Profile>
    {
    }

    public class Profile : ScriptableObject
    {
    }
}

namespace FronkonGames.LUTs.Fantasy
{
    public static class Fantasy
    {
        // No render pipeline runs here, so the effect's render feature is never installed.
        public static bool IsInRenderFeatures() => false;
    }

    public class FantasyVolume : LutVolume<Profile>
    {
        public void Release()
        {
        }
    }

    public class Profile : ScriptableObject
    {
    }
}

namespace FronkonGames.LUTs.Horror
{
    public static class Horror
    {
        // No render pipeline runs here, so the effect's render feature is never installed.
        public static bool IsInRenderFeatures() => false;
    }

    public class HorrorVolume : LutVolume<Profile>
    {
        public void Release()
        {
        }
    }

    public class Profile : ScriptableObject
    {
    }
}

namespace FronkonGames.LUTs.Unreal
{
    public static class Unreal
    {
        // No render pipeline runs here, so the effect's render feature is never installed.
        public static bool IsInRenderFeatures() => false;
    }

    public class UnrealVolume : LutVolume<Profile>
    {
        public void Release()
        {
        }
    }

    public class Profile : ScriptableObject
    {
    }
}
