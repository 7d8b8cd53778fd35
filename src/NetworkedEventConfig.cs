/*
 * A scriptable asset that names a networked event by Key. Publish hands this asset to the game
 * manager's networked event system.
 */
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Systems;
using UnityEngine;

namespace Bralezo.Scripts
{
    [CreateAssetMenu(fileName = "NetworkedEventConfig", menuName = "Bralezo/Configuration/NetworkedEventConfig")]
    public class NetworkedEventConfig : IdentifiableScriptableObject
    {
        public string Key;

        public void Publish()
        {
            GameManager.NetworkedEvents.PublishEvent(this);
        }
    }
}
