/*
 * Asks the local player's customization component to move to the next outfit, which goes through
 * its RPC to the state authority.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Utils.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.Network.Characters.Player
{
    public class PlayerRefActions : MonoBehaviour
    {
        public void SwitchOutfit(PlayerRef playerRef)
        {
            GameManager.LocalPlayer.GetComponentInChildren<PlayerCustomizationControls>().SelectNextOutfit();
        }
    }
}
