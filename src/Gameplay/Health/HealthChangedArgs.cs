/*
 * Holds old and new health values, plus the change between them and a death flag.
 */
namespace Bralezo.Scripts.Gameplay.Health
{
    public class HealthChangedArgs
    {
        public HealthChangedArgs(int oldHealth, int newHealth)
        {
            OldHealth = oldHealth;
            NewHealth = newHealth;
        }

        public int OldHealth { get; private set; }
        public int NewHealth { get; private set; }

        /// <summary>
        /// Negative for damage: going from 100 to 70 gives -30.
        /// </summary>
        public int HealthChange => NewHealth - OldHealth;
        public bool IsDead => NewHealth <= 0;
    }
}
