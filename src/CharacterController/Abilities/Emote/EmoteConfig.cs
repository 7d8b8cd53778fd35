/*
 * Asset that holds an emote's display name, numeric index and icon, created from the editor's
 * asset menu.
 */
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Abilities.Emote
{
	[CreateAssetMenu(fileName = "EmoteConfig", menuName = "Bralezo/Characters/Emote")]
	public class EmoteConfig : ScriptableObject
	{
		[SerializeField]
		public string EmoteName;

		[SerializeField]
		public ushort EmoteIndex;
		
		[SerializeField]
		public Sprite EmoteIcon;
	}
}
