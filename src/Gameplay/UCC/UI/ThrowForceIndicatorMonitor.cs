/*
 * Shows a fill bar for the current throw force while a drop-or-throw item ability is active.
 * Attaching a character hides the bar and listens for item abilities turning on or off. When a
 * DropOrThrow ability activates, the bar is filled, this object is shown and enabled, and the
 * ability is kept so LateUpdate can refresh the fill each frame. Deactivation hides the bar and
 * drops the ability reference.
 */
using Bralezo.Scripts.Gameplay.UCC.Abilities;
using Opsive.Shared.Game;
using Opsive.UltimateCharacterController.Character;
using Opsive.UltimateCharacterController.Character.Abilities;
using Opsive.UltimateCharacterController.Character.Abilities.Items;
using Opsive.UltimateCharacterController.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.UCC.UI
{
    public class ThrowForceIndicatorMonitor : CharacterMonitor
    {
        [SerializeField] private Image _fillImage;
        private DropOrThrow _throwAbility;

        protected override void OnAttachCharacter(GameObject character)
        {
            base.OnAttachCharacter(character);

            if (m_Character == null)
            {
                return;
            }
            
            // Stays hidden until a drop-or-throw ability activates.
            gameObject.SetActive(false);
            character.GetCachedComponent<UltimateCharacterLocomotion>().OnItemAbilityActiveEvent
                    .AddListener(OnAbilityActive);
        }

        private void OnAbilityActive(Ability ability, bool active)
        {
            if (ability is not DropOrThrow dropOrThrowAbility)
            {
                return;
            }

            if (active)
            {
                // Filled before the object is shown, so the first visible frame has the current
                // force rather than an old value.
                _fillImage.fillAmount = dropOrThrowAbility.GetCurrentThrowForceNormalized();   
            }

            gameObject.SetActive(active);
            // Disabling stops LateUpdate while no throw is being tracked.
            enabled = active;
            _throwAbility = active
                          ? dropOrThrowAbility
                          : null;
        }

        private void LateUpdate()
        {
            if (_throwAbility != null)
            {
                _fillImage.fillAmount = _throwAbility.GetCurrentThrowForceNormalized();
            }
        }

        protected override bool CanShowUI()
        {
            // The bar may only show while the tracked ability is both active and throwing.
            return base.CanShowUI() && _throwAbility is { IsActive: true, IsThrowing: true };
        }
    }
}
