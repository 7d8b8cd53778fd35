/*
 * Destroys its GameObject a set number of seconds after Start.
 */
using UnityEngine;

namespace Bralezo.Scripts
{
    public class DestroyAfterCooldown : MonoBehaviour
    {
        [SerializeField]
        private float _cooldown = 1f;  
        
        private void Start()
        {
            Destroy(gameObject, _cooldown);
        }
    }
}
