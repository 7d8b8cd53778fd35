/*
 * A crosshairs monitor that swaps the center crosshair to a pickup icon while the attached
 * character detects an object. It goes back to the default sprite when detection ends or the
 * character is detached.
 */
using Opsive.Shared.Game;
using Opsive.UltimateCharacterController.UI;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UCC.UI
{
    public class InteractiveCrosshairsMonitor : CrosshairsMonitor
    {
        [Header("Crosshair Icons")]
        [SerializeField] private Sprite _itemPickupIcon;

        private ItemEventHandler _itemEventHandler;

        protected override void OnAttachCharacter(UnityEngine.GameObject character)
        {
            base.OnAttachCharacter(character);

            if (character != null)
            {
                _itemEventHandler = character.GetCachedComponent<ItemEventHandler>();
                // Subscribes to the combined detection event, which reports both the start and the
                // end of a detection.
                _itemEventHandler.OnItemDetected.AddListener(OnItemDetected);
            }
            else
            {
                // With no character there is no detection to follow, so the default sprite is
                // restored.
                m_CenterCrosshairsImage.sprite = m_DefaultSprite;
            }
        }

        private void OnItemDetected(GameObject detectedItem, bool detected)
        {
            m_CenterCrosshairsImage.sprite = detected ? _itemPickupIcon : m_DefaultSprite;
        }
    }
}
