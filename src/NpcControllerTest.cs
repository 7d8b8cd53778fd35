/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using Bralezo.Scripts.Gameplay.Characters;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class NpcControllerTest : MonoBehaviour
    {
    }
}
