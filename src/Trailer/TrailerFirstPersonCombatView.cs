/*
 * A separate view type that adds only attributes to Combat, so the trailer camera can switch the
 * controller to it and back by type.
 */
using Opsive.Shared.StateSystem;
using Opsive.UltimateCharacterController.FirstPersonController.Camera.ViewTypes;
using Opsive.UltimateCharacterController.Camera.ViewTypes;

namespace Bralezo.Scripts.Trailer
{
	[System.Serializable]
	[RecommendedMovementType(typeof(Combat))]
	[AddState("Zoom", "f08c1d8b08898574baa7bd27c1b05e62")]
	public class TrailerFirstPersonCombatView : Combat
	{
	}
}
