/*
 * Feeds detection UI for an NPC: any actor other than the NPC itself may detect it, and its
 * context info is changed only in the flag case below, otherwise left as received.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.UI.Detectables;

namespace Bralezo.Scripts.Gameplay.Characters.Roles
{
    public class CustomerTooltips : ActorComponent<NpcActor>, IDetectableObjectDelegate
    {
        public bool CanBeDetected(ActorController actor)
        {
            return actor != Actor;
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            // Shown only while both flags are set: HasFlag needs every bit of the combined mask.
            if (Actor.HasFlag(NpcBehaviourFlags.WantsFood | NpcBehaviourFlags.HasEaten))
            {
                contextInfo.IsVisible = true;
                contextInfo.HighlightMode = DetectableHighlightMode.Neutral;
                contextInfo.DisplayName = "WAITING...";
            }
        }
    }
}
