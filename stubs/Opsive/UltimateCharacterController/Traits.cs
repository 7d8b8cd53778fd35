// Stand-in for UCC's health and damage types (plain: health holds its value; damage lowers it and raises
// "OnHealthDamage", reaching zero or Die raises "OnDeath", Heal raises it, Revive restores the full value
// and raises "OnRespawn"; damage data holds what is set on it; a damage processor does nothing).
using Opsive.Shared.Events;
using Opsive.Shared.StateSystem;
using UnityEngine;

namespace Opsive.UltimateCharacterController.Traits
{
    public class Health : StateBehavior
    {
        [SerializeField] protected float m_HealthValue = 100f;
        [SerializeField] protected float m_MaxHealthValue = 100f;

        public float HealthValue
        {
            get => m_HealthValue;
            set => m_HealthValue = value;
        }

        public virtual void OnDamage(Damage.DamageData damageData)
        {
            m_HealthValue -= damageData.Amount;
            Vector3 force = damageData.Direction * damageData.ForceMagnitude;
            EventHandler.ExecuteEvent(gameObject, "OnHealthDamage", damageData.Amount, damageData.Position, force, damageData.Attacker,
                damageData.HitCollider);
            if (m_HealthValue <= 0f)
            {
                Die(damageData.Position, force, damageData.Attacker);
            }
        }

        public virtual void Die(Vector3 position, Vector3 force, GameObject attacker)
        {
            m_HealthValue = 0f;
            EventHandler.ExecuteEvent(gameObject, "OnDeath", position, force, attacker);
        }

        /// <summary>
        /// Heal adds the full amount with no cap at the maximum and always returns true. In UCC the
        /// health attribute stays within its range, and Heal returns false when nothing could be
        /// healed.
        /// </summary>
        public virtual bool Heal(float amount)
        {
            m_HealthValue += amount;
            EventHandler.ExecuteEvent(gameObject, "OnHealthHeal", amount);
            return true;
        }

        public virtual void Revive()
        {
            m_HealthValue = m_MaxHealthValue;
            EventHandler.ExecuteEvent(gameObject, "OnRespawn");
        }
    }

    public class CharacterHealth : Health
    {
    }
}

namespace Opsive.UltimateCharacterController.Traits.Damage
{
    public interface IDamageSource
    {
        GameObject SourceOwner { get; }
    }

    public interface IDamageTarget
    {
        GameObject Owner { get; }
    }

    public class DamageData
    {
        public float Amount { get; set; }

        public Vector3 Position { get; set; }

        public Vector3 Direction { get; set; }

        public float ForceMagnitude { get; set; }

        public int Frames { get; set; }

        public float Radius { get; set; }

        public Collider HitCollider { get; set; }

        public IDamageSource DamageSource { get; set; }

        internal GameObject Attacker { get; private set; }

        // The attacker object is the damage source when it is one; else the attacker is.
        public void SetDamage(float amount, Vector3 position, Vector3 direction, float forceMagnitude, int frames, float radius,
            GameObject attacker, object attackerObject, Collider hitCollider)
        {
            Amount = amount;
            Position = position;
            Direction = direction;
            ForceMagnitude = forceMagnitude;
            Frames = frames;
            Radius = radius;
            Attacker = attacker;
            HitCollider = hitCollider;
            DamageSource = attackerObject as IDamageSource ?? (attacker != null ? new AttackerSource(attacker) : null);
        }

        private sealed class AttackerSource : IDamageSource
        {
            public AttackerSource(GameObject owner)
            {
                SourceOwner = owner;
            }

            public GameObject SourceOwner { get; }
        }
    }

    public class DamageProcessor : ScriptableObject
    {
        /// <summary>
        /// This body is empty, so processing damage changes nothing. UCC's default processor passes
        /// the damage on to the target's Damage method.
        /// </summary>
        public virtual void Process(IDamageTarget target, DamageData damageData)
        {
        }
    }
}
