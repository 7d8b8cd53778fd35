/*
 * Lists how an input action drives an ability: button, toggle or hold.
 */
namespace Bralezo.Scripts.CharacterController.Abilities {
    public enum InputActionAbilityMode {
        Button,
        Toggle,
        Hold
    }
}
