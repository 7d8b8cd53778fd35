// Stand-in for Distant Lands Lumen's LumenEffectPlayer (plain: holds its brightness; nothing is drawn).
using UnityEngine;

namespace DistantLands.Lumen
{
    public class LumenEffectPlayer : MonoBehaviour
    {
        public float brightness = 1f;

        public void RedoEffect()
        {
        }
    }
}
