/*
 * Fills a networked actor input struct in place through a ref parameter.
 */
namespace Bralezo.Scripts.CharacterController {
    public interface IActorNetworkInputWriter
    {
        void WriteInput(ref ActorNetworkInput input);
    }
}
