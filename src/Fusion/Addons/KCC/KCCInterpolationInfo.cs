namespace Fusion.Addons.KCC {
	/// <remarks>
	/// This must be <c>ref struct</c> so the safety of the references is provided by language rules.
	/// </remarks>
	public ref struct KCCInterpolationInfo {
		// PUBLIC MEMBERS

		public NetworkBehaviourBuffer FromBuffer;
		/// <summary>
		/// Offset marks where the property's words start, and it applies to both FromBuffer and
		/// ToBuffer.
		/// </summary>
		public NetworkBehaviourBuffer ToBuffer;
		public int Offset;
		/// <summary>
		/// Alpha is the weight used to blend from FromBuffer toward ToBuffer.
		/// </summary>
		public float Alpha;
	}
}
