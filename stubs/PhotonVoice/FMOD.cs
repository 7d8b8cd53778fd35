// Stand-in for Photon Voice's FMOD audio output (plain: it keeps nothing and plays nothing).
using FMOD.Studio;

namespace Photon.Voice.FMOD
{
    public class AudioOutEvent<T> : IAudioOut<T>
    {
        public AudioOutEvent(global::FMOD.System coreSystem, EventInstance fmodEvent, AudioOutDelayControl.PlayDelayConfig playDelayConfig,
            ILogger logger, string logPrefix, bool debugInfo)
        {
        }
    }
}
