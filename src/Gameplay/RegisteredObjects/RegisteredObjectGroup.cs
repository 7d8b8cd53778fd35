/*
 * An empty asset whose identity serves as a group key.
 */
using UnityEngine;
using VInspector;

namespace Bralezo.Scripts.Gameplay.RegisteredObjects
{
    [CreateAssetMenu(menuName = "Bralezo/Configuration/Registered Object Group")]
    public class RegisteredObjectGroup : ScriptableObject
    {
    }
}
