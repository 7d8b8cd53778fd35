/*
 * Serializable outfit parts a player can customize: robe, primary, accent and skin.
 */
using System;

namespace Bralezo.Scripts.Gameplay.Network.Characters.Player
{
        [Serializable]
        public enum CustomizationType
        {
            Robe,
            Primary,
            Accent,
            Skin
        }
}
