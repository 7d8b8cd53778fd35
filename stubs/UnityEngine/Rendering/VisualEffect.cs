// Stand-in for UnityEngine.VFX's VisualEffect (plain: nothing is simulated; it keeps its exposed values and
// whether it was played or stopped).
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();

        internal bool IsPlaying;

        public int GetInt(int nameID) => _ints.TryGetValue(nameID, out int value) ? value : 0;

        public void SetInt(int nameID, int i) => _ints[nameID] = i;

        public void Play() => IsPlaying = true;

        public void Stop() => IsPlaying = false;
    }
}

namespace UnityEngine.VFX.Utility
{
    // Callers import this namespace; nothing of it is called.
    public class VFXPropertyBinder : MonoBehaviour
    {
    }
}
