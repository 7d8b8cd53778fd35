/*
 * Overrides the local-player assignment hook with an empty body, so it does nothing then.
 */
using Bralezo.Scripts.Gameplay.LocalPlayer;

namespace Bralezo.Scripts.EditorTools
{
    public class DeveloperSettingsLoader : LocalPlayerMonoBehaviour
    {
        protected override void OnLocalPlayerAssigned()
        {
        }
    }
}
