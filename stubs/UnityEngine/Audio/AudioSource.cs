// Stand-in for UnityEngine's AudioSource and AudioClip (plain: no sound; a source keeps its clip and
// volume and is playing from Play until Stop).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal AudioClip()
        {
        }
    }

    public class AudioSource : Behaviour
    {
        [field: SerializeField] public AudioClip clip { get; set; }

        [field: SerializeField] public float volume { get; set; } = 1f;

        public bool isPlaying { get; private set; }

        // As in Unity, a source with no clip does not start playing.
        public void Play() => isPlaying = clip != null;

        public void Stop() => isPlaying = false;
    }
}
