/*
 * Finds which PlayerActor a collider belongs to, for TriggerArea. It searches the collider's
 * parents for the actor and, when skull detection is on, for a PlayerSkull whose player counts
 * instead.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Characters.Skull;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters
{
    public class PlayerTriggerArea : TriggerArea<PlayerActor>
    {
        [SerializeField] bool _detectSkull;
        
        protected override bool TryGetItem(Collider collider, out PlayerActor item)
        {
            item = collider.GetComponentInParent<PlayerActor>();

            if (item == null && _detectSkull)
            {
                var skull = collider.GetComponentInParent<PlayerSkull>();
                if (skull != null)
                {
                    item = skull.Player;
                }
            }
            
            // A skull whose Player is null still yields false.
            return item != null;
        }
    }
}
