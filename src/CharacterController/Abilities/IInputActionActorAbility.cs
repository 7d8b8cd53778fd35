/*
 * Gives an actor ability its input action configuration and its button, toggle or hold mode.
 */
using Bralezo.Scripts.Input;

namespace Bralezo.Scripts.CharacterController.Abilities {
    public interface IInputActionActorAbility
    {
        InputActionConfig InputActionConfig { get; }
        public InputActionAbilityMode InputActionMode { get; }
    }
}
