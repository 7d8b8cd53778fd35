// Stand-in for UCC's character locomotion, look sources and IK (plain: the locomotion holds its abilities,
// initialises them on Awake, raises its ability events when one starts or stops, and takes the look source
// that is attached to the character; it moves the character only when told to where it stands).
using Opsive.Shared.Events;
using Opsive.Shared.StateSystem;
using Opsive.UltimateCharacterController.Character.Abilities;
using Opsive.UltimateCharacterController.Character.Abilities.Items;
using Opsive.UltimateCharacterController.Events;
using UnityEngine;

namespace Opsive.UltimateCharacterController.Character
{
    public interface ILookSource
    {
        GameObject GameObject { get; }

        Transform Transform { get; }

        float LookDirectionDistance { get; }

        float Pitch { get; }

        Vector3 LookPosition(bool characterLookPosition);

        Vector3 LookDirection(bool characterLookDirection);

        Vector3 LookDirection(Vector3 lookPosition, bool characterLookDirection, int layerMask, bool includeRecoil, bool includeMovementSpread);
    }

    public abstract class CharacterLocomotion : StateBehavior
    {
    }

    public class UltimateCharacterLocomotion : CharacterLocomotion
    {
        [SerializeReference] protected Ability[] m_Abilities = new Ability[0];
        [SerializeReference] protected ItemAbility[] m_ItemAbilities = new ItemAbility[0];
        [SerializeField] protected UnityAbilityBoolEvent m_OnAbilityActiveEvent = new UnityAbilityBoolEvent();
        [SerializeField] protected UnityItemAbilityBoolEvent m_OnItemAbilityActiveEvent = new UnityItemAbilityBoolEvent();

        private ILookSource m_LookSource;

        public Ability[] Abilities => m_Abilities;

        public ItemAbility[] ItemAbilities => m_ItemAbilities;

        public UnityAbilityBoolEvent OnAbilityActiveEvent => m_OnAbilityActiveEvent;

        public UnityItemAbilityBoolEvent OnItemAbilityActiveEvent => m_OnItemAbilityActiveEvent;

        public ILookSource LookSource => m_LookSource;

        // Nothing moves the character here; a test may set it.
        public bool Moving { get; internal set; }

        /// <summary>
        /// Puts the character where it is told to stand, at once.
        /// </summary>
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool snapAnimator = true, bool stopAllAbilities = true)
        {
            // The snapAnimator and stopAllAbilities arguments are ignored here, so any active
            // ability keeps running after the move, whereas UCC stops the character's abilities
            // when stopAllAbilities is true.
            transform.SetPositionAndRotation(position, rotation);
        }

        public T GetAbility<T>() where T : Ability
        {
            foreach (Ability ability in m_Abilities)
            {
                if (ability is T found)
                {
                    return found;
                }
            }

            foreach (ItemAbility ability in m_ItemAbilities)
            {
                if (ability is T found)
                {
                    return found;
                }
            }

            return null;
        }

        internal void AbilityActiveChanged(Ability ability, bool active)
        {
            if (ability is ItemAbility itemAbility)
            {
                m_OnItemAbilityActiveEvent.Invoke(itemAbility, active);
            }
            else
            {
                m_OnAbilityActiveEvent.Invoke(ability, active);
            }
        }

        private void Awake()
        {
            for (int i = 0; i < m_Abilities.Length; i++)
            {
                m_Abilities[i]?.Initialize(this, i);
            }

            for (int i = 0; i < m_ItemAbilities.Length; i++)
            {
                m_ItemAbilities[i]?.Initialize(this, i);
            }

            EventHandler.RegisterEvent<ILookSource>(gameObject, "OnCharacterAttachLookSource", OnAttachLookSource);
        }

        private void OnDestroy() => EventHandler.UnregisterEvent<ILookSource>(gameObject, "OnCharacterAttachLookSource", OnAttachLookSource);

        private void OnAttachLookSource(ILookSource lookSource) => m_LookSource = lookSource;
    }

    // Looks from its transform towards its target (or straight ahead), and attaches itself to the character.
    public class LocalLookSource : MonoBehaviour, ILookSource
    {
        [SerializeField] protected Transform m_Target;
        [SerializeField] protected float m_LookDirectionDistance = 1f;

        public Transform Target
        {
            get => m_Target;
            set => m_Target = value;
        }

        public GameObject GameObject => gameObject;

        public Transform Transform => transform;

        public float LookDirectionDistance => m_LookDirectionDistance;

        public float Pitch => 0f;

        public Vector3 LookPosition(bool characterLookPosition) => transform.position;

        public Vector3 LookDirection(bool characterLookDirection) =>
            m_Target != null ? (m_Target.position - transform.position).normalized : transform.forward;

        public Vector3 LookDirection(Vector3 lookPosition, bool characterLookDirection, int layerMask, bool includeRecoil,
            bool includeMovementSpread) =>
            m_Target != null ? (m_Target.position - lookPosition).normalized : transform.forward;

        private void Start() => EventHandler.ExecuteEvent<ILookSource>(gameObject, "OnCharacterAttachLookSource", this);
    }

    public abstract class CharacterIKBase : StateBehavior
    {
    }

    public class CharacterIK : CharacterIKBase
    {
        [SerializeField] protected float m_LookAtBodyWeight = 0.05f;

        public float LookAtBodyWeight
        {
            get => m_LookAtBodyWeight;
            set => m_LookAtBodyWeight = value;
        }
    }
}
