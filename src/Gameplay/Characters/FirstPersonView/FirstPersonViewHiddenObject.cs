/*
 * Marker found by FirstPersonViewConfigurator; SetLayer changes only this GameObject's layer, not
 * its children's.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.FirstPersonView
{
    [RequireComponent(typeof(Renderer))]
    public class FirstPersonViewHiddenObject : MonoBehaviour
    {
        public void SetLayer(int layer)
        {
            gameObject.layer = layer;
        }
    }
}
