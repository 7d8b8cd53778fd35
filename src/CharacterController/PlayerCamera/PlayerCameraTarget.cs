/*
 * Declares an empty component that has no members and no behaviour of its own.
 */
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using UnityEngine;
using VInspector;
using Object = UnityEngine.Object;

namespace Bralezo.Scripts.CharacterController.PlayerCamera
{
    public class PlayerCameraTarget : MonoBehaviour
    {
    }
}
