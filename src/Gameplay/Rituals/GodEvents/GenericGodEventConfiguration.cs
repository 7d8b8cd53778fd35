/*
 * Adds nothing to GodEventConfiguration but makes it creatable from Unity's asset menu.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents
{
    [CreateAssetMenu(menuName = "Bralezo/Gods and Rituals/God Events/Generic God Event")]
    public class GenericGodEventConfiguration : GodEventConfiguration
    {
    }
}
