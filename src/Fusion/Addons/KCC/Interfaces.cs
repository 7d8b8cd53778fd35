namespace Fusion.Addons.KCC
{
	/// <summary>
	/// Types of individual collisions registered in <see cref="KCC"/> collider sweep tests and <see cref="KCCContacts.Collision"/>.
	/// </summary>
	public enum ECollisionType
	{
		/// <summary>
		/// Bit flags, so one contact can combine several types.
		/// </summary>
		None    = 0,
		/// <summary>
		/// Contact normal indicates ground.
		/// </summary>
		Ground  = 1 << 0,
		/// <summary>
		/// Contact normal indicates slope.
		/// </summary>
		Slope   = 1 << 1,
		/// <summary>
		/// Contact normal indicates wall.
		/// </summary>
		Wall    = 1 << 2,
		/// <summary>
		/// Contact normal indicates hang.
		/// </summary>
		Hang    = 1 << 3,
		/// <summary>
		/// Contact normal indicates top.
		/// </summary>
		Top     = 1 << 4,
		/// <summary>
		/// Contact entered collider inside of its bounds.
		/// </summary>
		Trigger = 1 << 5,
	}

	/// <summary>
	/// Types of colliders the <see cref="KCC"/> can register a collision with.
	/// </summary>
	public enum EColliderType
	{
		/// <summary>
		/// Exclusive values, not flags.
		/// </summary>
		None    = 0,
		Sphere  = 1,
		Capsule = 2,
		Box     = 3,
		Mesh    = 4,
		Terrain = 5,
	}

}
