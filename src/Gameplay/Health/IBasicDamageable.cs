/*
 * A damageable object reduced to a single parameterless Hit call.
 */
namespace Bralezo.Scripts.Gameplay.Health {
    public interface IBasicDamageable
    {
        public void Hit();
    }
}
