/*
 * Serializable entry that picks one material slot by renderer name and material index.
 */
using System;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network.Characters.Player
{
    [Serializable]
    public struct MaterialToCustomizeEntry
    {
        [Tooltip("Every renderer must have a unique name!")]
        public string RendererName;

        public int MaterialIndex;
    }
}
