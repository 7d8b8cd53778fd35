/*
 * Asset holding one inspector-set layer mask, read as its int bit mask through Value.
 */
using UnityEngine;

namespace Bralezo.Scripts.Utils.Configuration
{
    [CreateAssetMenu(menuName = "Bralezo/Configuration/Layer Mask Variable")]
    public class LayerMaskVariable : ScriptableObject
    {
        [Space] 
        [SerializeField] private LayerMask _layerMask;

        public int Value => _layerMask;
    }
}
