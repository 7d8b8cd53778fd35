namespace Fusion.Addons.KCC
{
	/// <summary>
	/// Types of <see cref="KCCSnapshotsRecorder"/> modes.
	/// </summary>
	public enum ERecorderType
	{
		/// <summary>
		/// Exclusive modes.
		/// </summary>
		None           = 0,
		Frame          = 1,
		EngineTime     = 2,
		MonitorTime    = 3,
		SimulationTick = 4,
	}

	/// <summary>
	/// Enum used to control whether the <see cref="KCC"/> state should be sent to registered observers.
	/// </summary>
	public enum EKCCTrace
	{
		/// <summary>
		/// Exclusive trace levels.
		/// </summary>
		None      = 0,
		Stage     = 1,
		Processor = 2,
	}

	/// <summary>
	/// Types of <see cref="KCC"/> collider shapes.
	/// </summary>
	public enum EKCCShape
	{
		None    = 0,
		Capsule = 1,
	}

	/// <summary>
	/// Types of <see cref="KCC"/> interpolation modes.
	/// </summary>
	public enum EKCCInterpolationMode
	{
		Full      = 0,
		Transform = 1,
	}

	/// <summary>
	/// Types of <see cref="KCC"/> feature flags.
	/// </summary>
	public enum EKCCFeature
	{
		/// <summary>
		/// Sequential indices, not masks, unlike the bit values in EKCCFeatures.
		/// </summary>
		None                = 0,
		CCD                 = 1,
		AntiJitter          = 2,
		PredictionCorrection= 3,
	}

	/// <summary>
	/// Types of <see cref="KCC"/> overlap query options.
	/// </summary>
	public enum EKCCHitsOverlapQuery
	{
		/// <summary>
		/// Exclusive query options.
		/// </summary>
		Default = 0,
		Reuse   = 1,
		New     = 2,
	}
}
