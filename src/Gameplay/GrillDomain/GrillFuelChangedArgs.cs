/*
 * Holds one fuel change: the old amount, the new amount and the maximum, plus whether it is the
 * silent snapshot sent on spawn rather than a real change.
 */
namespace Bralezo.Scripts.Gameplay.GrillDomain
{
	public class GrillFuelChangedArgs
	{
		public float PreviousFuelAmount { get; private set; }
		public float FuelAmount { get; private set; }
		public float MaxFuelAmount { get; private set; }

		/// <summary>
		/// Positive for refills and negative for burning; zero for the spawn snapshot, where both
		/// amounts are equal.
		/// </summary>
		public float FuelChangeAmount => FuelAmount - PreviousFuelAmount;
		public bool IsSilentChange { get; set; }

		public GrillFuelChangedArgs(float previousFuelAmount, float fuelAmount, float maxFuelAmount, bool isSilentChange)
		{
			PreviousFuelAmount = previousFuelAmount;
			FuelAmount = fuelAmount;
			MaxFuelAmount = maxFuelAmount;
			IsSilentChange = isSilentChange;
		}
	}
}
