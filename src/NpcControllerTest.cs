using Bralezo.Scripts.Gameplay.Characters;
using ImportantLibraries.Pathing;
using Unity.Cinemachine;
using UnityEngine;

namespace Bralezo.Scripts
{
    /// <summary>
    /// Empty component with no behaviour.
    /// </summary>
    public class NpcControllerTest : MonoBehaviour
    {
    }
}
