namespace Fusion.Addons.KCC
{
	using System.Runtime.CompilerServices;
	using UnityEngine;

	/// <summary>
	/// Unified plugin interface for all <see cref="KCC"/> plugin stages.
	/// </summary>
	public interface IBeforeStage
	{
		/// <summary>
		/// Called before simulation stage started.
		/// </summary>
		void BeforeStage(KCC kcc, KCCData data);
	}

	/// <summary>
	/// Unified plugin interface for all <see cref="KCC"/> plugin stages.
	/// </summary>
	public interface IAfterStage
	{
		/// <summary>
		/// Called after simulation stage started.
		/// </summary>
		void AfterStage(KCC kcc, KCCData data);
	}
}
