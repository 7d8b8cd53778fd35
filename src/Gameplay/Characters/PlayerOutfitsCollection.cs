/*
 * Holds an ordered outfit list edited as an asset; Colors exposes it read-only, and the indexer
 * returns an entry by position and throws when the index is out of range.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters
{
    [CreateAssetMenu(fileName = "ColorSchemes", menuName = "Bralezo/Misc/Color Schemes Collection")]
    public class PlayerOutfitsCollection : ScriptableObject
    {
        [SerializeField]
        private List<PlayerOutfit> _colors = new List<PlayerOutfit>();
        
        public IReadOnlyList<PlayerOutfit> Colors => _colors;
        public PlayerOutfit this[int index] => _colors[index];
    }
}
