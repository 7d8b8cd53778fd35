/*
 * Maps each god to a prefab in an asset. GodPrefabSet looks up one god's prefab from that asset.
 */
using System;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using GodspearP.BasicUtilities;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Bralezo.Scripts.Environment
{
    [CreateAssetMenu(fileName = "GodPrefabSet", menuName = "Bralezo/Misc/God Prefab Set", order = 4)]
    public class GodPrefabSetScriptableObject : IdentifiableScriptableObject
    {
        public EnumDictionary<Gods, GameObject> GodPrefabs = new EnumDictionary<Gods, GameObject>();
    }

    [Serializable]
    [MovedFrom(true, "Bralezo.Scripts", null, "GodPrefabSet")]
    public class GodPrefabSet
    {
        public GodPrefabSetScriptableObject GodPrefabSetScriptableObject;

        public GameObject GetPrefab(Gods god)
        {
            // With no asset assigned this gives null, which GodPrefabSetter treats as nothing to
            // spawn.
            if (GodPrefabSetScriptableObject == null)
                return null;
            return GodPrefabSetScriptableObject.GodPrefabs[god];
        }
    }
}
