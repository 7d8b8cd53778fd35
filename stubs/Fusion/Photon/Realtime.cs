// Stand-in for Fusion's Photon Realtime app settings (plain: there are no Photon servers here; the global
// settings are an asset with defaults, FixedRegion empty, that the runner reads a session's region from).
using System;
using UnityEngine;

namespace Fusion.Photon.Realtime
{
    [Serializable]
    public class FusionAppSettings
    {
        public string FixedRegion = "";

        public FusionAppSettings GetCopy() => (FusionAppSettings)MemberwiseClone();
    }

    public class PhotonAppSettings : ScriptableObject
    {
        private static PhotonAppSettings s_global;

        public FusionAppSettings AppSettings = new FusionAppSettings();

        /// <summary>
        /// Loaded from Resources ("PhotonAppSettings") when a data asset ships it, else made with defaults.
        /// </summary>
        public static PhotonAppSettings Global
        {
            get
            {
                if (s_global == null)
                {
                    s_global = Resources.Load<PhotonAppSettings>(nameof(PhotonAppSettings)) ?? CreateInstance<PhotonAppSettings>();
                }

                return s_global;
            }
        }
    }
}
