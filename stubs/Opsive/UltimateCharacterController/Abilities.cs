// Stand-in for UCC's abilities (plain: an ability knows its character, input names and active flag;
// StartAbility/StopAbility switch it on and off, call its AbilityStarted/AbilityStopped hooks and tell the
// locomotion; nothing is detected, animated or moved).
using System;
using Opsive.Shared.Input;
using Opsive.Shared.StateSystem;
using Opsive.UltimateCharacterController.Character.Abilities.Items;
using UnityEngine;

namespace Opsive.UltimateCharacterController.Character.Abilities
{
    [Serializable]
    public abstract class Ability : StateObject
    {
        public enum AbilityStartType
        {
            ButtonDown
        }

        public enum AbilityStopType
        {
            Manual
        }

        public enum AbilityBoolOverride
        {
            NoOverride,
            True
        }

        [SerializeField] protected string[] m_InputNames = new string[0];

        [NonSerialized] protected UltimateCharacterLocomotion m_CharacterLocomotion;
        [NonSerialized] protected GameObject m_GameObject;

        public string[] InputNames => m_InputNames;

        // The index of the input that last tried to start the ability; no input is read here.
        public int InputIndex { get; internal set; } = -1;

        public bool IsActive { get; private set; }

        public virtual bool IsConcurrent => false;

        public virtual bool CanReceiveMultipleStarts => false;

        public virtual int AbilityIntData => -1;

        internal void Initialize(UltimateCharacterLocomotion characterLocomotion, int index)
        {
            m_CharacterLocomotion = characterLocomotion;
            m_GameObject = characterLocomotion.gameObject;
            // The index argument is not stored here, while UCC keeps it as the ability's Index.
            Awake();
        }

        public virtual void Awake()
        {
        }

        public virtual bool CanStartAbility() => true;

        public virtual bool CanInputStartAbility(IPlayerInput playerInput) => true;

        public virtual void ApplyPosition()
        {
        }

        public bool StartAbility()
        {
            if ((IsActive && !CanReceiveMultipleStarts) || !CanStartAbility())
            {
                return false;
            }

            IsActive = true;
            AbilityStarted();
            m_CharacterLocomotion?.AbilityActiveChanged(this, true);
            return true;
        }

        public void StopAbility() => StopAbility(false);

        public void StopAbility(bool force)
        {
            if (!IsActive)
            {
                return;
            }

            IsActive = false;
            AbilityStopped(force);
            m_CharacterLocomotion?.AbilityActiveChanged(this, false);
        }

        protected virtual void AbilityStarted()
        {
        }

        protected virtual void AbilityStopped(bool force)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultStartTypeAttribute : Attribute
    {
        public DefaultStartTypeAttribute(Ability.AbilityStartType startType)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultStopTypeAttribute : Attribute
    {
        public DefaultStopTypeAttribute(Ability.AbilityStopType stopType)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultAbilityIndexAttribute : Attribute
    {
        public DefaultAbilityIndexAttribute(int index)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultUseRootMotionPositionAttribute : Attribute
    {
        public DefaultUseRootMotionPositionAttribute(Ability.AbilityBoolOverride useRootMotion)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultUseRootMotionRotationAttribute : Attribute
    {
        public DefaultUseRootMotionRotationAttribute(Ability.AbilityBoolOverride useRootMotion)
        {
        }
    }

    // Holds the object it detected; no detection runs here.
    [Serializable]
    public abstract class DetectObjectAbilityBase : Ability
    {
        [NonSerialized] protected GameObject m_DetectedObject;

        public GameObject DetectedObject
        {
            get => m_DetectedObject;
            internal set => m_DetectedObject = value;
        }

        public override bool CanStartAbility() => base.CanStartAbility() && m_DetectedObject != null;

        protected virtual bool ValidateObject(GameObject obj, RaycastHit? raycastHit) => obj != null;
    }

    [Serializable]
    public class Interact : DetectObjectAbilityBase
    {
    }

    [Serializable]
    public class Die : Ability
    {
        protected virtual int GetDeathTypeIndex(Vector3 position, Vector3 force, GameObject attacker) => 0;
    }
}

namespace Opsive.UltimateCharacterController.Character.Abilities.Items
{
    [Serializable]
    public abstract class ItemAbility : Ability
    {
    }

    [Serializable]
    public abstract class ItemSetAbilityBase : ItemAbility
    {
    }

    [Serializable]
    public class Use : ItemSetAbilityBase
    {
    }
}
