/*
 * Grill bundles three inspector-assigned parts: a fuel component, an opener and a kill sequence.
 * It exposes them along with flags derived from their state. The two argument classes carry
 * burning and empty changes to listeners. IsInSacrificeMode is a constant false, so
 * IsAcceptingMoney currently reduces to whether the fuel is burning.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain
{
    public class Grill : MonoBehaviour
    {
        [SerializeField]
        private GrillOpener _grillOpener;
        [SerializeField]
        private GrillFuel _grillFuel;
        [SerializeField]
        private GrillKillSequence _grillKillSequence;

        public GrillFuel Fuel => _grillFuel;

        public GrillOpener Opener => _grillOpener;

        public GrillKillSequence KillSequence => _grillKillSequence;

        public bool IsOpen => _grillOpener.IsOpen;

        public bool IsInSacrificeMode => false;

        public bool IsAcceptingMoney => _grillFuel.IsBurning && !IsInSacrificeMode;
    }
    
    public class GrillBurningChangedArgs
    {
        public GrillBurningChangedArgs(bool isBurning, bool isSilentChange)
        {
            IsBurning = isBurning;
            IsSilentChange = isSilentChange;
        }

        /// <summary>
        /// Changes raised through this constructor are never silent.
        /// </summary>
        public GrillBurningChangedArgs(bool isBurning) : this(isBurning, false)
        {
        }

        public bool IsBurning { get; private set; }
        public bool IsSilentChange { get; private set; }
    }

    public class GrillEmptyChangedArgs : GrillFuelChangedArgs
    {
        public GrillEmptyChangedArgs(float previousFuelAmount, float fuelAmount, float maxFuelAmount, bool isSilentChange) : base(previousFuelAmount, fuelAmount, maxFuelAmount, isSilentChange)
        {
        }

        /// <summary>
        /// Any fuel at or below zero counts as empty, so a negative amount also reports empty.
        /// </summary>
        public bool CurrentEmptyState => FuelAmount <= 0;
    }
}
