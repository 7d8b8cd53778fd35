namespace Fusion.Addons.KCC
{
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Types of managed <see cref="KCCLog"/> messages.
	/// </summary>
	public enum EKCCLogType
	{
		/// <summary>
		/// Ordered by severity.
		/// </summary>
		Info    = 0,
		Warning = 1,
		Error   = 2,
	}
}
