// Stand-in for UCC's character monitors (plain: a monitor attaches to the character set on it; crosshairs
// hold their images; nothing else is drawn).
using UnityEngine;
using UnityEngine.UI;

namespace Opsive.UltimateCharacterController.UI
{
    public abstract class CharacterMonitor : MonoBehaviour
    {
        [SerializeField] protected GameObject m_Character;

        protected virtual void Awake()
        {
            if (m_Character != null)
            {
                OnAttachCharacter(m_Character);
            }
        }

        protected virtual void OnAttachCharacter(GameObject character) => m_Character = character;

        protected virtual bool CanShowUI() => m_Character != null;
    }

    public class CrosshairsMonitor : CharacterMonitor
    {
        [SerializeField] protected Image m_CenterCrosshairsImage;
        [SerializeField] protected Sprite m_DefaultSprite;
    }
}
