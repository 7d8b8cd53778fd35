// Stand-in for Photon Voice's Fusion integration (plain: a network object that marks a voice owner).
using Fusion;

namespace Photon.Voice.Fusion
{
    public class VoiceNetworkObject : NetworkBehaviour
    {
    }
}
