/*
 * Consumes networked actor input, given both the current and the previous value.
 */
namespace Bralezo.Scripts.CharacterController {
    public interface IActorNetworkInputReader
    {
        void ReadInput(ActorNetworkInput current, ActorNetworkInput previous);
    }
}
