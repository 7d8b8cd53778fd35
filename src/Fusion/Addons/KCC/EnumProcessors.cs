namespace Fusion.Addons.KCC
{
	using System;

	/// <summary>
	/// Enum used to set <see cref="KCC"/> processors feature flags.
	/// </summary>
	[Flags]
	public enum EKCCFeatures
	{
		/// <summary>
		/// Each value is a bit flag. Bit 0 is unused.
		/// </summary>
		None                = 0,
		CCD                 = 1 << 1,
		AntiJitter          = 1 << 2,
		PredictionCorrection= 1 << 3,
		/// <summary>
		/// -1 sets every bit, so it contains every current and future flag.
		/// </summary>
		All                 = -1,
	}

	/// <summary>
	/// Enum used to configure the tick ownership logic for <see cref="PlatformProcessor"/>.
	/// </summary>
	public enum EKCCAuthorityBehavior
	{
		/// <summary>
		/// Values are exclusive choices, not flags.
		/// </summary>
		PredictFixed_InterpolateRender = 0,
		PredictFixed_PredictRender     = 1,
	}
}
