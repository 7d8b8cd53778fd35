/*
 * Distinguishes keyboard from gamepad input, with Keyboard as the zero default.
 */
namespace Bralezo.Scripts.Input
{
    public enum ControlScheme
    {
        Keyboard,
        Gamepad,
    }
}
